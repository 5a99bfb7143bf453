using UnityEngine;

/// <summary>
/// Makes the blob of a blob controller from its prefab, under the blob parent. The blob's object
/// is destroyed once the blob reports it is destroyed.
/// </summary>
public class BlobFactory : MonoBehaviour
{
    [SerializeField]
    protected Blob blobPrefab;

    [SerializeField]
    protected Transform blobParent;

    /// <summary>
    /// args is for factories that set the blob up from it; this one makes the prefab as it is.
    /// </summary>
    public virtual Blob CreateBlob(object args)
    {
        Transform parent = blobParent != null ? blobParent : transform;
        Blob blob = NGUITools.AddChild(parent.gameObject, blobPrefab.gameObject).GetComponent<Blob>();
        blob.DestroyedEvent += OnBlobDestroyed;
        return blob;
    }

    private void OnBlobDestroyed(Blob blob)
    {
        blob.DestroyedEvent -= OnBlobDestroyed;
        Destroy(blob.gameObject);
    }
}
