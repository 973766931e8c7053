/*
 * An animation contract: start it, tick it, ask whether it has ended, end it, or call CreateDebug
 * with a GameObject.
 */
using UnityEngine;

using Newtonsoft.Json.Linq;



public interface IQualeniaAnim
{
	void Start();
	void Tick();
	bool IsEnded { get; }
	void End();
	void CreateDebug(GameObject o);
}
