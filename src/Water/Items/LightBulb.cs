/*
 * Switches a bulb between sad, excited and happy faces by activating exactly one face object and
 * hiding the other two. ForceHappy also turns the particle object on, and none of these methods
 * ever turns it off again.
 */
using UnityEngine;

namespace Water.Items
{
  public class LightBulb : Item
  {
	public GameObject faceSad;
    public GameObject faceExcited;
    public GameObject faceHappy;
    public GameObject particle;

    public void ForceSad()
    {
      faceSad.gameObject.SetActive(true);
      faceExcited.gameObject.SetActive(false);
      faceHappy.gameObject.SetActive(false);
    }

    public void ForceExcited()
    {
      faceSad.gameObject.SetActive(false);
      faceExcited.gameObject.SetActive(true);
      faceHappy.gameObject.SetActive(false);
    }
    
    public void ForceHappy()
    {
      faceSad.gameObject.SetActive(false);
      faceExcited.gameObject.SetActive(false);
      faceHappy.gameObject.SetActive(true);
      particle.gameObject.SetActive(true);
    }
  }
}
