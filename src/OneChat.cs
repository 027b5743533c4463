/*
 * Keeps one chat bubble inside the width of its parent list, rechecking every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OneChat : MonoBehaviour {
    public ContentSizeFitter contentSizeFitter;
    public RectTransform contentRect;
    public RectTransform bubbleRect;
    public RectTransform selfRect;
    public int id;
    public TextMeshProUGUI uname;
    public TextMeshProUGUI text;
    public Image icon;

    // Start is called before the first frame update
    void Start() {
        // The parent's RectTransform replaces any value assigned in the inspector.
        contentRect = transform.parent.GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update() {
        // With more than 100 units of margin the bubble takes its preferred width; otherwise it is
        // fixed at parent width − 100 and the row is made 40 taller than the bubble. E.g. parent
        // 600, bubble 550: 600 > 650 fails, so the bubble becomes 500 wide.
        if (contentRect.rect.width > bubbleRect.rect.width + 100) {
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        }
        else {
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            bubbleRect.sizeDelta = new Vector2(contentRect.rect.width - 100, bubbleRect.sizeDelta.y);
            selfRect.sizeDelta = new Vector2(selfRect.rect.width, bubbleRect.sizeDelta.y + 40);
        }
    }
}
