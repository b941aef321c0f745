/*
 * Encodes the assigned texture to PNG once at start, then sends those same bytes as an OSC blob
 * every frame.
 */
using UnityEngine;

using uOSC;

[RequireComponent(typeof(uOscClient))]
public class ClientBlobTest : MonoBehaviour
{
    [SerializeField]
    private Texture2D texture;

    private byte[] byteTexture_;

    void Start()
    {
        byteTexture_ = texture.EncodeToPNG();
    }

    void Update()
    {
        GetComponent<uOscClient>().Send("/uOSC/blob", byteTexture_);
    }
}
