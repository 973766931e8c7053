using System.Collections.Generic;
using UnityEngine;

namespace com.belvaro
{
    /// <summary>
    /// An animation placed in the scene. Its named parameters (the target object, a value text)
    /// are handed to it before it plays; CreateAnim gives the queued step that plays it for
    /// `time` seconds.
    /// </summary>
    public class QualeniaAnim : MonoBehaviour
    {
        public const string TargetParameter = "target";
        public const string ValueParameter = "value";

        public QualeniaAnimController controller;
        public GameObject target;
        public float time;

        protected Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetObjectParameter(string name, GameObject value)
        {
            parameters[name] = value;
            if (name == TargetParameter) target = value;
        }

        public void SetTargetParameter(GameObject value)
        {
            SetObjectParameter(TargetParameter, value);
        }

        public void SetStringValueParameter(string value)
        {
            parameters[ValueParameter] = value;
        }

        public string StringValue
        {
            get
            {
                object v;
                return parameters.TryGetValue(ValueParameter, out v) ? v as string : null;
            }
        }

        /// <summary>
        /// Queues this animation on its controller.
        /// </summary>
        public void PlayAnim()
        {
            controller.Add(CreateAnim());
        }

        public virtual IQualeniaAnim CreateAnim()
        {
            return new Step(this);
        }

        /// <summary>
        /// Called when the step starts; shows the animation's object.
        /// </summary>
        protected virtual void OnAnimStart()
        {
            gameObject.SetActive(true);
        }

        protected virtual void OnAnimEnd()
        {
        }

        protected class Step : IQualeniaAnim
        {
            private readonly QualeniaAnim _owner;
            private float _endTime;
            private bool _started;

            public Step(QualeniaAnim owner)
            {
                _owner = owner;
            }

            public void Start()
            {
                _started = true;
                _endTime = Time.time + _owner.time;
                if (_owner != null) _owner.OnAnimStart();
            }

            public void Tick() { }

            public bool IsEnded { get { return _started && (_owner == null || Time.time >= _endTime); } }

            public void End()
            {
                if (_owner != null) _owner.OnAnimEnd();
            }

            public void CreateDebug(GameObject o)
            {
                o.name = _owner != null ? _owner.name : "QualeniaAnim";
            }
        }
    }
}
