/*
 * Reports 2D collisions with objects that carry a HotItem component through two Unity events.
 * onCollided fires once when such a contact begins, and onStick fires on every physics step while
 * that contact lasts.
 */
using UnityEngine;
using UnityEngine.Events;
using Water.Items;

namespace Water
{
    public class FlipGlass : MonoBehaviour
    {
        public UnityEvent onCollided = new UnityEvent();
        public UnityEvent onStick = new UnityEvent();

        void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.collider != null && collision.collider.GetComponent<HotItem>() != null)
            {
                onCollided.Invoke();
            }
        }

        void OnCollisionStay2D(Collision2D collision)
        {
            if (collision.collider != null && collision.collider.GetComponent<HotItem>() != null)
            {
                onStick.Invoke();
            }
        }
    }
}
