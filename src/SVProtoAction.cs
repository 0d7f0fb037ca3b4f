/*
 * Base lifecycle for a step run by an SVActionSequence. Start and Finish set the started and
 * finished flags, and Update and LateUpdate are empty hooks. Completion is set only by
 * ForceComplete, and Restart clears it along with the finished flag but leaves HasStarted as it
 * was. Only nonBlocking is serialized here, as protobuf member 2.
 */
using UnityEngine;
using ProtoBuf;

[ProtoContract] public class SVProtoAction : ProtoData
{
    protected bool _hasStarted = false;
    protected bool _isComplete = false;
    protected bool _hasFinished = false;
    protected SVActionSequence _sequence = null; //the action sequence that's currently running it
    [ProtoMember(2, IsRequired = false)] public bool nonBlocking; //should the sequence be blocked until complete?

    // Constructor
    public SVProtoAction() : base()
    {
        nonBlocking = false;
    }
    
    // Properties
    public bool Blocking {
        // Inverse view of the serialized nonBlocking field, so setting either one updates both.
        get {return !nonBlocking ;}
        set {nonBlocking = !value;}
    }
    public bool HasStarted {
        get {return _hasStarted;}
        set {_hasStarted = value;}
    }
    public bool HasFinished {
        get {return _hasFinished;}
    }
    public SVActionSequence Sequence {
        get {return _sequence;}
        set {_sequence = value;}
    }

    // Methods
    public virtual void Start() {
        _hasStarted = true;
    }
    public virtual void Update() {
    }
    public virtual void LateUpdate() {
    }
    public virtual void Finish() {
        _hasFinished = true;
    }
    public virtual bool IsComplete() {
        return _isComplete;
    }
    
    public virtual void ForceComplete() {
        _isComplete = true;
    }
    public virtual void Restart() {
        _isComplete = false;
        _hasFinished = false;
    }
}
