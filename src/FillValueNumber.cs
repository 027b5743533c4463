using UnityEngine;

public class FillValueNumber : MonoBehaviour
{

    // Update is called once per frame
    private void Update()
    {
        float f = TargetImage.fillAmount * 100.0f;
        this.gameObject.GetComponent<UnityEngine.UI.Text>().text = f.ToString("F0");//F0表示取整
    }

    public UnityEngine.UI.Image TargetImage;
}
