/*
 * MaxSdk adds nothing and exposes MaxSdkAndroid's members under the MaxSdk name.
 */
using UnityEngine;
using MaxSdkBridge = MaxSdkUtils;

public class MaxSdk : MaxSdkAndroid
{

}
