// A stand-in for Unity's UI and TextMeshPro components, not the real ones: they hold what the scripts set and read.
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.UI {
    public class Image : Component {
        public Color color = Color.white;
        public float fillAmount = 1;
    }

    public class Text : Component {
        public string text = "";
    }

    public class Selectable : Component {
        public bool interactable = true;

        // Not interactable while a CanvasGroup above it is not, as in Unity.
        public bool IsInteractable() {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup group && !group.interactable)
                    return false;
            return interactable;
        }
    }

    public class Button : Selectable {
        public UnityEvent onClick = new UnityEvent();
    }

    // onValueChanged fires when isOn changes; its listeners take no argument, as a persistent listener set in the Inspector.
    public class Toggle : Selectable {
        private bool on;
        public UnityEvent onValueChanged = new UnityEvent();

        public bool isOn {
            get => on;
            set {
                if (on == value)
                    return;
                on = value;
                onValueChanged.Invoke();
            }
        }
    }

    public class ContentSizeFitter : Component {
        public enum FitMode {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        public FitMode horizontalFit;
    }
}

namespace TMPro {
    public class TextMeshProUGUI : Component {
        public string text = "";
    }

    public class TMP_InputField : Component {
        public string text = "";
    }

    public class TMP_Dropdown : Component {
        public int value;
    }

    public abstract class TMP_InputValidator {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
