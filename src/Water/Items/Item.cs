/*
 * Base for every level piece. Subclasses override Serialize and Deserialize for their own settings
 * as text, the transform is saved separately, and editor validation is forwarded to
 * OnDataUpdatedInEditor.
 */
using System.Globalization;
using UnityEngine;

namespace Water.Items
{
  public class Item : MonoBehaviour
  {
    protected virtual void OnValidate()
    {
      OnDataUpdatedInEditor();
    }

    public virtual void OnDataUpdatedInEditor()
    {
    }

    public virtual void Deserialize(string data)
    {
    }

    public void DeserializeTransform(string data)
    {
      // Expects five space-separated numbers: x, y, z angle in degrees, scale x and scale y. For
      // example, "1.5 -2 90 1 1" gives position (1.5, -2), a 90 degree turn and unit scale.
      string[] split = data.Split(' ');
      transform.position = new Vector2(float.Parse(split[0], CultureInfo.InvariantCulture), float.Parse(split[1], CultureInfo.InvariantCulture));
      transform.rotation = Quaternion.AngleAxis(float.Parse(split[2], CultureInfo.InvariantCulture), Vector3.forward);
      transform.localScale = new Vector3(float.Parse(split[3], CultureInfo.InvariantCulture), float.Parse(split[4], CultureInfo.InvariantCulture), 1f);
    }

    public virtual string Serialize()
    {
      return string.Empty;
    }
    
    public string SerializeTransform()
    {
      // The angle comes from eulerAngles, so a turn of -90 degrees is saved as 270.
      return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4}", transform.position.x, transform.position.y, transform.rotation.eulerAngles.z, transform.localScale.x, transform.localScale.y);
    }
  }
}
