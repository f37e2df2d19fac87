/*
 * Names the three keyboard layouts: Qwerty, French and Dvorak.
 */
namespace VRKeys 
{
	using UnityEngine;

	public enum KeyboardLayout
	{
		Qwerty,
		French,
		Dvorak
	}
}
