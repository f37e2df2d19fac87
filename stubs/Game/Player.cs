// Stand-in for the game's local player control: vp_ first-person controller and camera, move controller, movement input, player actions.
using UnityEngine;

public class vp_FPController : MonoBehaviour
{
}

public class vp_FPCamera : MonoBehaviour
{
}

public class vp_Spring
{
}

public class PlayerMoveController : MonoBehaviour
{
}

public class MovementInput
{
}

public class LocalPlayerCamera : MonoBehaviour
{
}

public class PlayerActionsLocal
{
}
