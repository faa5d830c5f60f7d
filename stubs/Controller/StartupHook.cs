// Stands in for the Xbox 360 controller: a virtual game controller in the SDL that MonoGame uses,
// driven from the keyboard (keys in README.md). A .NET startup hook, named in 002_Source/BlastOff.csproj,
// attaches it before MonoGame starts, so Game1's first GamePad.GetState(...).IsConnected sees it.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Startup hook that attaches the keyboard-driven virtual controller (SDL player one).
/// </summary>
public static unsafe class StartupHook
{
    const string SDL = "libSDL2-2.0.so.0";

    /// <summary>
    /// Key (SDL scancode, 0 = none) of each button in SDL's controller order:
    /// A, B, X, Y, Back, Guide, Start, left stick, right stick, LB, RB, DPad up, down, left, right.
    /// </summary>
    static readonly byte[] m_buttonKeys = { 4, 5, 27, 28, 42, 0, 22, 0, 0, 225, 229, 82, 81, 80, 79 };

    static IntPtr m_pad;

    [StructLayout(LayoutKind.Sequential)]
    struct VirtualJoystickDesc
    {
        public ushort version, type, naxes, nbuttons, nhats, vendor_id, product_id, padding;
        public uint button_mask, axis_mask;
        public IntPtr name, userdata;
        public delegate* unmanaged[Cdecl]<IntPtr, void> Update;
        public IntPtr SetPlayerIndex, Rumble, RumbleTriggers, SetLED, SendEffect;
    }

    [DllImport(SDL)] static extern int SDL_InitSubSystem(uint flags);
    [DllImport(SDL)] static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc desc);
    [DllImport(SDL)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
    [DllImport(SDL)] static extern byte* SDL_GetKeyboardState(IntPtr numkeys);
    [DllImport(SDL)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
    [DllImport(SDL)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

    /// <summary>
    /// Starts SDL's joystick subsystem and attaches the virtual controller (game controller type, 6 axes, 15 buttons).
    /// </summary>
    public static void Initialize()
    {
        SDL_InitSubSystem(0x200); // SDL_INIT_JOYSTICK
        VirtualJoystickDesc desc = new VirtualJoystickDesc { version = 1, type = 1, naxes = 6, nbuttons = 15, Update = &Update };
        m_pad = SDL_JoystickOpen(SDL_JoystickAttachVirtualEx(ref desc));
    }

    /// <summary>
    /// Called by SDL at every event pump: copies the keyboard onto the pad. Arrows drive the DPad and the
    /// left stick (SDL's +y is down); left/right Ctrl pull the triggers, which rest at -32768.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
    static void Update(IntPtr userdata)
    {
        byte* keys = SDL_GetKeyboardState(IntPtr.Zero);
        for (int i = 0; i < m_buttonKeys.Length; i++)
        {
            SDL_JoystickSetVirtualButton(m_pad, i, keys[m_buttonKeys[i]]);
        }
        SDL_JoystickSetVirtualAxis(m_pad, 0, (short)((keys[79] - keys[80]) * 32767));
        SDL_JoystickSetVirtualAxis(m_pad, 1, (short)((keys[81] - keys[82]) * 32767));
        SDL_JoystickSetVirtualAxis(m_pad, 4, (short)(keys[224] * 65535 - 32768));
        SDL_JoystickSetVirtualAxis(m_pad, 5, (short)(keys[228] * 65535 - 32768));
    }
}
