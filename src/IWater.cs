/*
 * Water base component: mode reads Simple and ignores assignments unless overridden.
 */
using UnityEngine;

public class IWater : MonoBehaviour
{
	public virtual WaterMode mode {
	get { return WaterMode.Simple; }
		set {}
	}

	public enum WaterMode {
		Simple = 0,
		Reflective = 1,
		Refractive = 2,
	};
}
