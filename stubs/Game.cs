// Stand-in for the game's own classes that the plug-in touches, in the global namespace like the
// game's: the flashlight with the vanilla part of its per-frame update, the player, and the
// game's menu and input state, which the host sets.
using UnityEngine;

public class FlashlightController : MonoBehaviour
{
    public enum State { Off, Rise, On }

    public static FlashlightController Instance;

    public PlayerAvatar PlayerAvatar;
    public Light spotlight;
    public Behaviour halo;
    public bool active;
    public bool LightActive;
    public State currentState;

    // Vanilla: the beam is lit while the flashlight is active and in a lit state.
    private void Update()
    {
        bool lit = active && (currentState == State.Rise || currentState == State.On);
        LightActive = lit;
        if (spotlight != null) spotlight.enabled = lit;
        if (halo != null) halo.enabled = lit;
    }
}

public class PlayerAvatar
{
    public bool isLocal;
    public bool isDisabled;
}

public static class SemiFunc
{
    // Set by the host.
    public static string Locale = "en";
    public static bool InMenuLevel;
    public static bool NoTextInputs = true;

    public static string LocaleGetCode() => Locale;
    public static bool MenuLevel() => InMenuLevel;
    public static bool NoTextInputsActive() => NoTextInputs;
}

public class MenuManager
{
    public static MenuManager instance;

    public object currentMenuPage;
}

public class GameDirector
{
    public static GameDirector instance;

    public bool DisableInput;
}
