/*
 * A name-keyed event hub: listeners register a MessageDelegate under a MethodName. SendEvent
 * invokes every delegate combined under that name, passing the arguments as one object array.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DigitalColoring
{
    public class MessageManager : BaseManager
    {
        private Dictionary<MethodName, MessageDelegate> delegateDict;

        public MessageManager(GlobalControl globalControl)
            : base(globalControl)
        {
            delegateDict = new Dictionary<MethodName, MessageDelegate>();
        }

        public override void Awake()
        {
            base.Awake();
        }

        // Start is called before the first frame update
        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// 添加监听
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="messageDelegate"></param>
        public void AddListener(MethodName methodName, MessageDelegate messageDelegate)
        {
            // Adding again under an existing name combines the delegates, so all of them run on
            // send, in the order added. Adding the same delegate twice makes it run twice.
            if (!delegateDict.ContainsKey(methodName))
                delegateDict.Add(methodName, messageDelegate);
            else
                delegateDict[methodName] += messageDelegate;
        }

        /// <summary>
        /// 移除监听
        /// </summary>
        /// <param name="methodName"></param>
        public void RemoveListener(MethodName methodName, MessageDelegate messageDelegate)
        {
            // Removing from a name never added logs an error and changes nothing. Removing the
            // last delegate leaves the name mapped to null instead of removing it.
            if (!delegateDict.ContainsKey(methodName))
            {
                Debug.LogError("none");
                return;
            }
            else
                delegateDict[methodName] -= messageDelegate;
        }

        /// <summary>
        /// 发送事件
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="objs"></param>
        public void SendEvent(MethodName methodName, params object[] objs)
        {
            if (delegateDict.ContainsKey(methodName))
            {
                // A name whose delegates were all removed is skipped quietly here, with no error
                // logged.
                if (delegateDict[methodName] != null)
                    delegateDict[methodName](objs);
            }
            else
            {
                // Sending under a name that was never added only logs an error; no listener runs.
                Debug.LogError("unregistered:" + methodName.ToString());
            }
        }
    }
}
