// The host's part of the engine stand-in (Unity is not available here): a mouse drag over an object,
// as the app's scripts read it through Input (the left button held, the "Mouse Y" axis moving), an
// input axis held as keys would hold it, and the audio source line of `show`.
using System;
using System.Globalization;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>
        /// `drag path dy [seconds]`: the pointer enters the object, the left button goes down (pointer
        /// down on the object), the "Mouse Y" axis holds dy for the seconds (one frame when not given),
        /// then the button goes up (pointer up).
        /// </summary>
        private static string Drag(GameObject go, string path, string rest)
        {
            (float dy, float seconds) = ValueAndSeconds(rest);
            string unreachable = Reach(go, path);
            if (unreachable != null)
            {
                return unreachable;
            }
            MovePointer(go);
            PointerEventData data = Pointer();
            SendUp<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            Input.SetMouseButton(0, true);
            HoldAxis("Mouse Y", dy, seconds);
            Input.SetMouseButton(0, false);
            SendUp<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            Run(FrameSeconds, FrameSeconds); // the release reaches Input's readers before a next press
            return "";
        }

        /// <summary>`axis name value [seconds]`: the input axis holds value for the seconds (one frame when not given), then returns to 0.</summary>
        private static string HoldAxis(string name, string rest)
        {
            (float value, float seconds) = ValueAndSeconds(rest);
            HoldAxis(name, value, seconds);
            return "";
        }

        private static void HoldAxis(string name, float value, float seconds)
        {
            Input.SetAxis(name, value);
            Run(seconds, FrameSeconds);
            Input.SetAxis(name, 0f);
        }

        /// <summary>"value [seconds]": the seconds are one frame when not given.</summary>
        private static (float, float) ValueAndSeconds(string rest)
        {
            string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : FrameSeconds;
            return (float.Parse(args[0], CultureInfo.InvariantCulture), seconds);
        }

        private static string AudioState(AudioSource a)
        {
            string state = " audio(volume=" + F(a.volume) + " pitch=" + F(a.pitch) + " pan=" + F(a.panStereo)
                + (a.mute ? " muted" : "") + (a.loop ? " loop" : "") + (a.isPlaying ? " playing" : "");
            return state + (a.PlayedOneShots.Count > 0 ? " oneshots=" + a.PlayedOneShots.Count + " last=" + a.PlayedOneShots[a.PlayedOneShots.Count - 1].name : "") + ")";
        }
    }
}
