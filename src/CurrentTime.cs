using UnityEngine;
using UnityEngine.UI;

public class CurrentTime : MonoBehaviour
{

    [SerializeField]
    Text m_Text;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
}
