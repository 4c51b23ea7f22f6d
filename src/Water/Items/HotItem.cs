/*
 * Base for hot surfaces. Every collision raises onContact with the other object. A drop that
 * touches the surface is replaced by steam at the first contact point and is handed back to the
 * spawner. A hiss then plays with a random volume and pitch, at most once every half second.
 */
using UnityEngine;
using Five;
using Albeza;

namespace Water.Items
{
  public class HotItem : Item
  {
    public OnContactEvent onContact = new OnContactEvent();
    public AudioSource audioSource;
    private float lastAudioPlayTime;
    
    protected virtual void OnCollisionEnter2D(Collision2D coll)
    {
      onContact.Invoke(coll.gameObject);

      if (coll.gameObject.CompareTag("Drop"))
      {
        GameObject steam = SceneSingleton<Spawner>.Instance.Spawn("steam");
        steam.transform.position = coll.contacts[0].point;
        SceneSingleton<Spawner>.Instance.UnSpawn(coll.gameObject);

        // Throttle example: a drop arriving 0.3 s after the last sound plays nothing, and the
        // timestamp advances even while effects are muted.
        if (Time.time - lastAudioPlayTime >= 0.5f)
        {
          if (!Singleton<AlbezaController>.Instance.IsSFXMuted)
          {
            audioSource.volume = UnityEngine.Random.Range(0.6f, 1f);
            audioSource.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
            audioSource.PlayOneShot(audioSource.clip);
          }

          lastAudioPlayTime = Time.time;
        }
      }
    }
    
    public class OnContactEvent : UnityEngine.Events.UnityEvent<GameObject>
    {}
  }
}
