/*
 * Stand-in for Unity's Input System: actions with bindings grouped by control scheme, a reference
 * to an action, and the UI input module's submit and cancel actions. Display strings are made
 * from the bound control's name, as the Input System does when a control has no display name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public string path { get; set; }
        public string groups { get; set; }

        public static InputBinding MaskByGroup(string group)
        {
            return new InputBinding { groups = group };
        }

        /// <summary>
        /// "&lt;Gamepad&gt;/buttonSouth" reads "Button South".
        /// </summary>
        public string ToDisplayString()
        {
            string control = path.Substring(path.LastIndexOf('/') + 1);
            var words = new StringBuilder();
            foreach (char c in control)
            {
                if (char.IsUpper(c)) words.Append(' ');
                words.Append(words.Length == 0 ? char.ToUpperInvariant(c) : c);
            }
            return words.ToString();
        }
    }

    public sealed class InputAction
    {
        private readonly List<InputBinding> bindingList = new List<InputBinding>();

        public InputAction(string name)
        {
            this.name = name;
        }

        public string name { get; }
        public IReadOnlyList<InputBinding> bindings => bindingList;

        /// <summary>
        /// groups names the control schemes, separated by ';'.
        /// </summary>
        public InputAction AddBinding(string path, string groups)
        {
            bindingList.Add(new InputBinding { path = path, groups = groups });
            return this;
        }
    }

    public static class InputActionRebindingExtensions
    {
        /// <summary>
        /// The display strings of the bindings in the mask's group, joined by " | "; empty when
        /// none is bound.
        /// </summary>
        public static string GetBindingDisplayString(this InputAction action, InputBinding bindingMask)
        {
            return string.Join(" | ", action.bindings
                .Where(binding => binding.groups != null && binding.groups.Split(';').Contains(bindingMask.groups))
                .Select(binding => binding.ToDisplayString()));
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            return new InputActionReference { action = action, name = action.name };
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        public InputActionReference submit { get; set; }
        public InputActionReference cancel { get; set; }
    }
}
