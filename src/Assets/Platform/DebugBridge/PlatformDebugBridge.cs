/*
 * Listens for the H key every frame and, on each press, sends itself a hierarchy message tagged
 * with a rising counter. OnMessage also takes messages from outside. Any message of the form
 * Hierarchy#argument passes the argument to a HierarchyParser, together with the serialized custom
 * type and property lists.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

using Assets.Platform.WebApi.Core;
using UniRx;


namespace Assets.Platform.DebugBridge
{
    public class PlatformDebugBridge : MonoBehaviour
    {               
        private const string HierarchyTag = "Hierarchy";
        private const char HierarchyMessageSeparator = '#';
        [SerializeField] private string[] _customTargetTypes;
        [SerializeField] private string[] _customProperties;


        /// <summary>
        /// Static, so all instances share this counter and it keeps rising for the whole run: the
        /// first press sends "Hierarchy#0", the next "Hierarchy#1".
        /// </summary>
        static int _id = 0;


        private void Start()
        {
            DontDestroyOnLoad(gameObject);


            Observable.EveryUpdate()
            .Where((_) => Input.GetKeyDown(KeyCode.H))
            .Subscribe(x =>
            {
                OnMessage(HierarchyTag + HierarchyMessageSeparator + _id++);
            });
        }


        /// <summary>
        /// Handles the messages sent from the debug library.
        /// </summary>
        /// <param name="msg">
        /// A <see cref="System.String"/>
        /// </param>
        public void OnMessage(string msg)
        {

            Debug.Log(ExtHelpers.ToColorYellow("[PlatformDebugBridge] OnMessage:" + msg));
                
            string[] splitResult = msg.Split(HierarchyMessageSeparator);

            // A message with another '#' splits into three or more parts and is ignored, as is any
            // message whose first part is not exactly Hierarchy.
            if (null != splitResult && 2 == splitResult.Length && splitResult[0] == HierarchyTag)
            {
                // Get Path and argument back
                string hierarchyFullPath = splitResult[1];
                // Process the hierarchy message
                HierarchyParser parser = new HierarchyParser(hierarchyFullPath);
                parser.Go(false, _customTargetTypes, _customProperties);
            }
        }


    }
}
