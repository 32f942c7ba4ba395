// Stand-in for Photon PUN classic 1.7x's PhotonView, Photon.MonoBehaviour, the PunRPC attribute, PhotonMessageInfo and
// PhotonStream. RPCs whose targets include the local player run at once on the view's GameObject; nothing leaves this
// machine; what would go to other players is recorded. The stand-in's own controls (not PUN API): PhotonView.ReceiveRpc delivers
// an RPC from another player, PhotonNetwork.SentRpcs lists the RPCs sent to others.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

/// <summary>Marks a method that PhotonView.RPC may call.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    internal PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view)
    {
        this.sender = sender; this.timestamp = timestamp; photonView = view;
    }
}

public class PhotonView : Photon.MonoBehaviour
{
    public int viewID;
    /// <summary>The owning player's ID; 0 for scene objects (the master client's).</summary>
    public int ownerId;
    public object[] instantiationData;

    public bool isMine { get { return ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID; } }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom) { NotInRoom(methodName); return; }
        bool toMaster = target == PhotonTargets.MasterClient;
        if (!toMaster || !PhotonNetwork.isMasterClient)
            PhotonNetwork.SentRpcs.Add(new PhotonNetwork.SentRpc(this, methodName, toMaster ? PhotonNetwork.masterClient : null, parameters));
        if (toMaster ? PhotonNetwork.isMasterClient : target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered)
            Execute(methodName, PhotonNetwork.player, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom) { NotInRoom(methodName); return; }
        if (targetPlayer == null) { Debug.LogError("RPC(" + methodName + ") can't be sent to a null PhotonPlayer."); return; }
        if (targetPlayer.isLocal) Execute(methodName, PhotonNetwork.player, parameters);
        else PhotonNetwork.SentRpcs.Add(new PhotonNetwork.SentRpc(this, methodName, targetPlayer, parameters));
    }

    /// <summary>Stand-in control (not PUN API): an RPC arrives from another player (a remote one from PhotonNetwork.AddRemotePlayer).</summary>
    public void ReceiveRpc(string method, PhotonPlayer sender, params object[] args) { Execute(method, sender, args); }

    static void NotInRoom(string methodName)
    {
        if (PhotonNetwork.logLevel != PhotonLogLevel.ErrorsOnly) Debug.LogWarning("RPCs can only be sent in rooms: " + methodName + " was dropped.");
    }

    static readonly Dictionary<(Type, string), MethodInfo[]> rpcMethods = new Dictionary<(Type, string), MethodInfo[]>();

    static MethodInfo[] RpcMethods(Type type, string name)
    {
        MethodInfo[] found;
        if (rpcMethods.TryGetValue((type, name), out found)) return found;
        var list = new List<MethodInfo>();
        for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(m => m.Name == name && m.IsDefined(typeof(PunRPC), false)));
        return rpcMethods[(type, name)] = list.ToArray();
    }

    /// <summary>The arguments to call the method with (a trailing PhotonMessageInfo is filled in), or null when they don't fit.</summary>
    static object[] Fit(ParameterInfo[] ps, object[] args, PhotonMessageInfo info)
    {
        bool withInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
        if (!withInfo && ps.Length != args.Length) return null;
        for (int i = 0; i < args.Length; i++)
        {
            Type t = ps[i].ParameterType;
            if (args[i] == null ? t.IsValueType && Nullable.GetUnderlyingType(t) == null : !t.IsInstanceOfType(args[i])) return null;
        }
        return withInfo ? args.Concat(new object[] { info }).ToArray() : args;
    }

    void Execute(string methodName, PhotonPlayer sender, object[] args)
    {
        args = args ?? new object[0];
        var info = new PhotonMessageInfo(sender, PhotonNetwork.time, this);
        bool called = false;
        foreach (UnityEngine.MonoBehaviour mb in GetComponents<UnityEngine.MonoBehaviour>())
        {
            foreach (MethodInfo m in RpcMethods(mb.GetType(), methodName))
            {
                object[] callArgs = Fit(m.GetParameters(), args, info);
                if (callArgs == null) continue;
                called = true;
                try { m.Invoke(mb, callArgs); }
                catch (TargetInvocationException e) { Engine.Report(e.InnerException); }
                break;
            }
        }
        if (!called)
            Debug.LogError("PhotonView " + viewID + " (" + name + ") has no [PunRPC] method " + methodName + " taking ("
                + string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name)) + ").");
    }
}

/// <summary>The stream of OnPhotonSerializeView: values written in order, read back in the same order.</summary>
public class PhotonStream
{
    readonly bool write;
    readonly List<object> data;
    int readIndex;

    public PhotonStream(bool write, object[] incomingData)
    {
        this.write = write;
        data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get { return write; } }

    public void SendNext(object obj)
    {
        if (!write) { Debug.LogError("PhotonStream.SendNext: the stream is for reading."); return; }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (write) { Debug.LogError("PhotonStream.ReceiveNext: the stream is for writing."); return null; }
        return data[readIndex++];
    }

    void Pass<T>(ref T value)
    {
        if (write) data.Add(value);
        else if (readIndex < data.Count) value = (T)data[readIndex++];
    }
    public void Serialize(ref bool value) { Pass(ref value); }
    public void Serialize(ref Vector3 value) { Pass(ref value); }
    public void Serialize(ref Quaternion value) { Pass(ref value); }
}
