using UnityEngine;

public class Alert_Signup : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        this.gameObject.SetActive(false);
    }

    public void OnbtnPress()
    {
        this.gameObject.SetActive(false);
    }
}
