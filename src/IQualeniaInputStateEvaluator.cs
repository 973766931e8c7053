/*
 * Turns a GameObject into a state string through its single EvaluateState method.
 */
using UnityEngine;

public interface IQualeniaInputStateEvaluator
{
	string EvaluateState(GameObject o);
}
