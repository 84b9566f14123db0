// Stand-in for Unity's Input System (UnityEngine.InputSystem): sets of actions that the host presses and releases.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        private bool _pressed;

        public InputAction(string name) => this.name = name;

        public string name { get; }

        public bool IsPressed() => _pressed;

        /// <summary>Host side: the player presses or releases the control bound to this action.</summary>
        public void Press(bool pressed = true) => _pressed = pressed;
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly Dictionary<string, InputAction> _actions = new();

        public bool enabled { get; private set; }

        public void Enable() => enabled = true;

        public InputAction FindAction(string actionNameOrId) => _actions.TryGetValue(actionNameOrId, out InputAction action) ? action : null;

        /// <summary>Host side: the asset's actions, as the project's input settings define them.</summary>
        public InputAction AddAction(string name) => _actions[name] = new InputAction(name);
    }
}
