/*
 * Two interfaces that each expose a settable destination, one as a TransformLocalStruct and one as
 * a TransformStruct.
 */
using UnityEngine;

public interface ITransformLocalDestination {
	TransformLocalStruct Destination {get; set;}
}

public interface ITransformDestination {
	TransformStruct Destination {get; set;}
}
