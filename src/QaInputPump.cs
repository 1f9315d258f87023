/*
 * When the Input System is set to process events manually, this pumps it once per frame ahead of
 * other scripts and makes the assigned keyboard and mouse current.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace SovereignStorm
{
    [DefaultExecutionOrder(-10000)]
    public sealed class QaInputPump : MonoBehaviour
    {
        public Keyboard keyboard;
        public Mouse mouse;
        private void Update()
        {
            if(InputSystem.settings.updateMode!=InputSettings.UpdateMode.ProcessEventsManually)return;
            InputSystem.Update();
            keyboard?.MakeCurrent();
            mouse?.MakeCurrent();
        }
    }
}
