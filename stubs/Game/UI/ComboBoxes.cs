// Stand-in for the game's XUi combo boxes and simple button: a held value, an enabled flag, change and press events.
using System.Collections.Generic;

public abstract class XUiC_ComboBox<TValue> : XUiController
{
    public bool enabled = true;
    public event XUiEvent_GenericValueChangedEventHandler OnValueChangedGeneric;

    public bool Enabled
    {
        get => enabled;
        set => enabled = value;
    }

    public virtual TValue Value { get; set; }

    // A change made by the player: setting Value from code raises no event, as in the game.
    public void ChangeValue(TValue _newValue)
    {
        if (!enabled) return;
        Value = _newValue;
        OnValueChangedGeneric?.Invoke(this);
    }
}

public class XUiC_ComboBoxBool : XUiC_ComboBox<bool> { }

public class XUiC_ComboBoxInt : XUiC_ComboBox<long> { }

public class XUiC_ComboBoxFloat : XUiC_ComboBox<double> { }

public class XUiC_ComboBoxList<TValue> : XUiC_ComboBox<TValue>
{
    public List<TValue> Elements = new List<TValue>();
    int selectedIndex = -1;
    TValue currentValue;

    public int SelectedIndex
    {
        get => selectedIndex;
        set
        {
            selectedIndex = value;
            if (value >= 0 && value < Elements.Count) currentValue = Elements[value];
        }
    }

    public override TValue Value
    {
        get => currentValue;
        set
        {
            currentValue = value;
            selectedIndex = Elements.IndexOf(value);
        }
    }
}

public class XUiC_SimpleButton : XUiController
{
    public bool Enabled = true;
    public string Label = "";
    public event XUiEvent_OnPressEventHandler OnPressed;

    // A click on the button; a disabled button ignores it.
    public void Press(int _mouseButton)
    {
        if (Enabled) OnPressed?.Invoke(this, _mouseButton);
    }
}
