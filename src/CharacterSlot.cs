using UnityEngine;

/// <summary>
/// Behaviour with no logic; its Start and Update bodies are empty.
/// </summary>
public class CharacterSlot : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
