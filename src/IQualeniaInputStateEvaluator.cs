using UnityEngine;
using UnityEngine.Events;

public interface IQualeniaInputStateEvaluator
{
	string EvaluateState(GameObject o);
}
