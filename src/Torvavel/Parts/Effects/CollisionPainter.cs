using UnityEngine;

public class CollisionPainter : MonoBehaviour
{
    [SerializeField] private GameObject _paintTemplate;

    /// <summary>Leaves a paint mark at the contact, facing the surface and held by what was hit.</summary>
    public void Paint(Collision collision)
    {
        ContactPoint contact = collision.GetContact(0);
        GameObject paint = Instantiate(_paintTemplate, contact.point, Quaternion.LookRotation(-contact.normal));
        paint.transform.SetParent(collision.transform);
    }
}
