/*
 * Keeps a stack of UI panels on the Canvas. Pushing pauses the current top panel, loads and
 * instantiates the requested prefab from Resources on first use, then enters it. Popping exits the
 * top panel and resumes the one beneath. Instances are cached per PanelType and reused.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace DigitalColoring
{
    /// <summary>
    /// 用于管理UI界面窗口
    /// </summary>
    public class UIManager : BaseManager
    {
        public UIManager(GlobalControl globalControl) : base(globalControl)
        {
            uiPanelStack = new Stack<BasePanel>();
            uiPanelDict = new Dictionary<PanelType, BasePanel>();
        }

        private Stack<BasePanel> uiPanelStack;

        private Dictionary<PanelType, BasePanel> uiPanelDict;

        public override void Awake()
        {
            base.Awake();
            // The selection panel becomes the first stack entry as soon as the manager wakes.
            PushPanel(PanelType.SelectionPanel);
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// 压栈
        /// </summary>
        public void PushPanel(PanelType panelType)
        {
            //判断一下栈里面是否有页面
            if (uiPanelStack.Count > 0)
            {
                BasePanel topPanel = uiPanelStack.Peek();
                topPanel.OnPause();
            }

            //检测界面字典中是否包含了此pagetype，如果没有，则加载，然后入栈
            if (!uiPanelDict.ContainsKey(panelType))
            {
                Debug.Log("--------" + panelType.ToString());
                // Loads the prefab from UIPanelPrefabs/<PanelType name> under Resources, so prefab
                // file names must match the enum names. A GameObject named Canvas must exist in
                // the scene.
                var panelPrefab = Resources.Load<BasePanel>(Path.Combine("UIPanelPrefabs", panelType.ToString()));
                BasePanel panelInstance = Object.Instantiate(panelPrefab);
                //把页面预设体设置为  canvas的子节点
                panelInstance.transform.SetParent(GameObject.Find("Canvas").transform, false);
                panelInstance.PanelInit(globalControl, this);

                uiPanelDict.Add(panelType, panelInstance);
            }

            //把即将要显示的页面取出来入栈
            BasePanel panel = uiPanelDict[panelType];
            // Panels are cached but not kept unique on the stack. Pushing a type that is already
            // on top pushes the same instance again, which then gets OnPause followed by OnEnter.
            uiPanelStack.Push(panel);
            panel.OnEnter();
        }

        /// <summary>
        /// 出栈
        /// </summary>
        public void PopPanel()
        {
            if (uiPanelStack.Count <= 0)
            {
                return;
            }

            //关闭栈顶页面的显示
            BasePanel topPanel = uiPanelStack.Pop();
            topPanel.OnExit();

            if (uiPanelStack.Count <= 0)
            {
                return;
            }
            BasePanel panel = uiPanelStack.Peek();
            panel.OnResume();
        }
    }
}
