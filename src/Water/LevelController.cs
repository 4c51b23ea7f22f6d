/*
 * Runs one level. Deserialize rebuilds the pieces from pipe-separated text, and Serialize writes
 * them back. The optional flow is told about initialization, each spawned piece, loading,
 * readiness, simulation start and destruction. Once StartSimulation releases the sleeping pieces,
 * Update asks the flow each frame whether the level is completed or failed and raises the matching
 * event once. The piece named Metadata is kept for others to read.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using Five;
using Water.Items;
using Water.Flows;

namespace Water
{
  public class LevelController : SceneSingleton<LevelController>
  {
    Metadata metadata;
    float simulationStartTime;
    bool isSimulated;
    bool isFinished;
    BaseFlow flow;
    List<SleepStart> sleepStart = new List<SleepStart>();

    [HideInInspector]
    public UnityEvent onCompleted, onFailed;

    public Metadata Metadata { get { return metadata; } }
    /// <summary>
    /// Seconds since the simulation started or the timer was last reset; 0 before the simulation
    /// starts.
    /// </summary>
    public float SimulationTime { get { return isSimulated ? Time.time - simulationStartTime : 0f; } }
    public bool IsSimulated { get { return isSimulated; } }
    public bool IsFinished { get { return isFinished; } }
    public BaseFlow Flow { get { return flow; } }
    public string ThumbnailPrefix { get { return flow == null ? string.Empty : flow.GetThumbnailPrefix(); } }

    [SerializeField]
    [HideInInspector]
    public string editorGameClass;

    public void Initialize(BaseFlow flow)
    {
      this.flow = flow;

      if (flow != null)
        flow.OnInitialized();
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();

      if (flow != null)
        flow.OnDestroyed();
    }

    public void Ready()
    {
      if (flow != null)
        flow.OnReady();
    }

    public void ResetSimulationTimer()
    {
      simulationStartTime = Time.time;
    }

    public void StartSimulation()
    {
      // Repeat calls do nothing, so pieces are released and the timer is set only once.
      if (isSimulated) return;

      // Automatically wake objects up
      for (int i=0; i<sleepStart.Count; i++)
      {
        sleepStart[i].Simulate();
      }

      isSimulated = true;
      simulationStartTime = Time.time;

      if (flow != null)
        flow.OnSimulationStarted();
    }

    void Update()
    {
      if (!isSimulated) return;
      // isFinished makes the completed or failed event fire a single time, while any other state
      // keeps the polling going.
      if (isFinished) return;
      if (flow == null) return;

      switch (flow.OnUpdate())
      {
        case BaseFlow.State.Completed:
          onCompleted.Invoke();
          isFinished = true;
          break;

        case BaseFlow.State.Failed:
          onFailed.Invoke();
          isFinished = true;
          break;
      }
    }

    void SpawnItem(string prefabName, string transformData, string itemData)
    {
      // The prefab is loaded from Resources under Items/ plus the name. The instance is renamed to
      // that name so the Metadata check can match it.
      Item item = Instantiate(Resources.Load<Item>("Items/" + prefabName), transform);
      item.name = prefabName;
      item.DeserializeTransform(transformData);
      item.Deserialize(itemData);
      OnItemSpawned(item);
    }

    void OnItemSpawned(Item item)
    {
      if (item.name == "Metadata")
        metadata = item as Metadata;

      var sleepStart = item.GetComponent<SleepStart>();
      if (sleepStart != null)
      {
        this.sleepStart.Add(sleepStart);
      }

      if (flow != null)
        flow.OnItemSpawned(item);
    }

    public void Deserialize(string data)
    {
      // Fields come in triples of type name, transform text and piece data. Six fields spawn two
      // pieces, while seven or eight still spawn two and the leftover fields are ignored.
      string[] split = data.Split('|');
      int state = 0;
      string itemName = string.Empty;
      string transformData = string.Empty;
      string itemData = string.Empty;

      for (int i=0; i<split.Length; i++)
      {
        if (state == 0)
        {
          itemName = split[i];
          state = 1;
        }
        else if (state == 1)
        {
          transformData = split[i];
          state = 2;
        }
        else if (state == 2)
        {
          itemData = split[i];
          SpawnItem(itemName, transformData, itemData);
          state = 0;
        }
      }

      if (flow != null)
        flow.OnDeserialized();
    }

    public string Serialize()
    {
      StringBuilder builder = new StringBuilder();
      // Every active Item under this object is written and named by its class, so each class needs
      // a prefab of the same name under Resources/Items to load again.
      var items = GetComponentsInChildren<Item>();

      for (int i=0; i<items.Length; i++)
      {
        builder.Append(items[i].GetType().Name);
        builder.Append("|");
        builder.Append(items[i].SerializeTransform());
        builder.Append("|");
        builder.Append(items[i].Serialize());

        // No separator follows the last triple, which keeps the field count a multiple of three
        // for Deserialize.
        if (i < items.Length - 1)
          builder.Append("|");
      }
      
      return builder.ToString();
    }
  }
}
