using UnityEngine;
using Newtonsoft.Json.Linq;

public enum qualenia_TextureShaderProperties
{
	_MainTex,
	_DistortTex,
	_Mask,
	_Cutout,
	_CutoutTex,
	_Bump,	
	_BumpTex,	/// yes there exist both.  Sigh.
	_EmissionTex
}
