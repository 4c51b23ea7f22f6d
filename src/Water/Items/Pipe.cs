/*
 * Water source that, once opened, launches drops from the spawner at a fixed interval in one of
 * four directions. It counts down its supply, or runs without limit when the count is -1. Start
 * turns the saved direction into a visible pipe and a launch vector and copies the supply into the
 * live counter. All pipes share one static drop container, which ClearWaters empties.
 */
using System;
using UnityEngine;
using Five;
using Albeza;

namespace Water.Items
{
  public class Pipe : Item
  {
    public enum Direction
    {
      Top,
      Right,
      Bottom,
      Left
    }

    [Serializable]
    public struct Data
    {
      public Direction direction;
      public float velocity;
      public float spawnRadius;
      public float waterInterval;
      public int waterCount;
    }

    /// <summary>
    /// Shared by every pipe. Awake creates it when it is missing or has been destroyed, since a
    /// destroyed Unity object compares equal to null.
    /// </summary>
    static Transform waterContainer;
    public static Transform WaterContainer { get { return waterContainer; } }
    public Data data = new Data();
    
    /// <summary>
    /// Live remaining drops, copied from data.waterCount in Start. A value of -1 means no limit,
    /// and 0 means nothing is emitted.
    /// </summary>
    [HideInInspector]
    public int waterCount;
    
    [Header("Pipes")]
    public GameObject pipeHorizontal;
    public GameObject pipeVertical;

    AudioSource audioSource;
    Vector3 directionVector;
    float interval;
    float soundInterval;
    bool isOpened;
    float directionAngle;

    public static void ClearWaters()
    {
      // Each child is detached before it is unspawned, so childCount falls on every pass whatever
      // the spawner does with the object.
      while (waterContainer.childCount > 0)
      {
        Transform child = waterContainer.GetChild(0);
        child.SetParent(null);
        SceneSingleton<Spawner>.Instance.UnSpawn(child.gameObject);
      }
    }

    void Awake()
    {
      if (waterContainer == null)
      {
        waterContainer = new GameObject("Water Container").transform;
      }
      
      audioSource = GetComponent<AudioSource>();
    }

    void Start()
    {
      UpdatePipeData();
      waterCount = data.waterCount;
    }

    void Update()
    {
      if (!isOpened) return;
      // Stops once the supply is used up; -1 passes as unlimited.
      if (waterCount <= 0 && waterCount != -1) return;

      interval += Time.deltaTime;
      // At most one drop per frame: with an interval of 0.1 and a 0.25 s frame, one drop spawns
      // and 0.15 carries over.
      if (interval >= data.waterInterval)
      {
        if (waterCount > 0 || waterCount == -1)
        {
          GameObject water = SceneSingleton<Spawner>.Instance.Spawn("drop");
          water.transform.SetParent(waterContainer);
          // The offset is random within a square of half-width spawnRadius around the pipe.
          water.transform.position = transform.position + new Vector3(
            UnityEngine.Random.Range(-data.spawnRadius, data.spawnRadius),
            UnityEngine.Random.Range(-data.spawnRadius, data.spawnRadius));
          // A Right pipe with velocity 5 starts its drops at (5, 0).
          water.GetComponent<Rigidbody2D>().velocity = directionVector.ToVector2() * data.velocity;
          interval -= data.waterInterval;
          if (waterCount > 0) waterCount--;
        }
      }

      // The hiss has its own quarter-second timer and only runs while the pipe is open and water
      // remains.
      soundInterval += Time.deltaTime;
      if (soundInterval >= 0.25f)
      {
        if (!Singleton<AlbezaController>.Instance.IsSFXMuted)
        {
          audioSource.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
          audioSource.Play();
        }

        soundInterval -= .25f;
      }
    }

    void UpdatePipeData()
    {
      pipeHorizontal.gameObject.SetActive(false);
      pipeVertical.gameObject.SetActive(false);

      switch (data.direction)
      {
        case Direction.Top:
          directionAngle = 0f;
          pipeVertical.gameObject.SetActive(true);
          pipeVertical.transform.localRotation = Quaternion.Euler(0, 0, 180);
          break;

        case Direction.Right:
          directionAngle = 270f;
          pipeHorizontal.gameObject.SetActive(true);
          pipeHorizontal.transform.localRotation = Quaternion.identity;
          break;

        case Direction.Bottom:
          directionAngle = 180f;
          pipeVertical.gameObject.SetActive(true);
          pipeVertical.transform.localRotation = Quaternion.identity;
          break;

        case Direction.Left:
          directionAngle = 90f;
          pipeHorizontal.gameObject.SetActive(true);
          pipeHorizontal.transform.localRotation = Quaternion.Euler(0, 0, 180f);
          break;
      }

      // Rotating up by the angle gives Top (0, 1), Right (1, 0), Bottom (0, -1) and Left (-1, 0).
      directionVector = Quaternion.Euler(0, 0, directionAngle) * Vector2.up;
    }

    public void Open()
    {
      isOpened = true;
    }

    public void Close()
    {
      isOpened = false;
    }

    public override void OnDataUpdatedInEditor()
    {
      UpdatePipeData();
    }

    void OnDrawGizmos()
    {
      Gizmos.color = Color.red;
      // Recomputing here keeps the gizmo current in the editor, and it also toggles the pipe
      // objects on every draw.
      UpdatePipeData();
      Gizmos.DrawLine(transform.position, transform.position + directionVector);
    }

    public override void Deserialize(string data)
    {
      this.data = JsonUtility.FromJson<Data>(data);
    }

    public override string Serialize()
    {
      return JsonUtility.ToJson(data);
    }
  }
}
