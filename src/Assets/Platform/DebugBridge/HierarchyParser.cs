/*
 * Walks every loaded scene, plus the objects returned for PlatformMain, and records active
 * GameObjects as nested XML elements. Objects that carry a target component get attributes for
 * screen position, size, pivot, text, clickability and any requested custom properties. The XML is
 * saved indented to QA/Hierarchy.xml under persistentDataPath. It can also be written to the log
 * in numbered chunks tagged with the id. The constructor creates the folder, so Go only writes the
 * file.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System;
using RenbeVik.InfinityScrollView;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assets.Platform.Common;
using System.Collections.Generic;
using System.Reflection;

namespace Assets.Platform.DebugBridge
{
    public class HierarchyParser
    {
        /// <summary>
        /// An object that has any of these components gets full attributes. Custom types are
        /// appended to this list, and the list is never cleared between Go calls.
        /// </summary>
        List<Type> _targets = new List<Type>
        {
            typeof(Button),
            typeof(EventTrigger),
            typeof(Text),
            typeof(Image)
        };

        const string FolderPath = "QA";
        const int MaxCharsAmountPerPacket = 800;

        string _id;

        string[] _customProperties = null;
        string[] _customTargetTypes = null;

        public HierarchyParser(string id)
        {
            // With an empty file name, the path is the QA folder itself. CreateDirectory does
            // nothing if the folder already exists.
            string path = GetFullPath(string.Empty);

            Directory.CreateDirectory(path);
            _id = id;
        }

        public void Go(bool consoleOutput = false, string[] customTargetTypes = null, string[] customProperties = null)
        {
            _customProperties = customProperties;
            _customTargetTypes = customTargetTypes;

            if (customTargetTypes != null)
            {
                foreach (string n in customTargetTypes)
                {
                    // Type.GetType needs an assembly-qualified name for types outside the calling
                    // assembly and the core library. Names it can't resolve are skipped, and types
                    // already in the list are not added twice.
                    System.Type type = Type.GetType(n);
                    if (type != null && _targets.IndexOf(type) < 0)
                        _targets.Add(type);
                }
            }

            XmlDocument xml = new XmlDocument();
            XmlElement prefab = xml.CreateElement("PlatformDebugBridge");
            xml.AppendChild(prefab);
            
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene s = SceneManager.GetSceneAt(i);
                GoThroughScene(s, xml, prefab);
            }

            XmlElement customElements = xml.CreateElement("CustomElements");
            prefab.AppendChild(customElements);
            CollectObjects(xml, customElements, PlatformTools.FindObjects<PlatformMain>().Select(p=>p.transform).ToArray());

            
            
            // Logging is forced on so that the save message and chunks appear even when the logger
            // is disabled. The previous setting is restored at the end.
            bool logEnabled = Debug.unityLogger.logEnabled;
            Debug.unityLogger.logEnabled = true;

            SaveHierarchyToDrive(xml.OuterXml);

            if (consoleOutput)
            {
                string serialized = xml.OuterXml;

                // For example, 2000 characters give packet 0 and packet 1 of 800 each, then packet
                // 2 with the last 400 followed by the finish marker. A text of exactly 800
                // characters goes out as packet 0 with the marker.
                int packetCounter = 0;
                while (serialized.Length > MaxCharsAmountPerPacket)
                {
                    Debug.Log("Hierarchy:" + _id + "_" + packetCounter + ":" + serialized.Substring(0, MaxCharsAmountPerPacket));

                    serialized = serialized.Remove(0, MaxCharsAmountPerPacket);
                    packetCounter++;
                }

                Debug.Log("Hierarchy:" + _id + "_" + packetCounter + ":" + serialized + "HierarchyFinish_" + _id);
            }

            Debug.unityLogger.logEnabled = logEnabled;
        }

        private void GoThroughScene(Scene scene, XmlDocument xml, XmlElement parent)
        {
            XmlElement scene_e = xml.CreateElement("Scene");
            scene_e.SetAttribute("name", scene.name);
            CollectObjects(xml, scene_e, scene.GetRootGameObjects().Select(o=>o.transform).ToArray());

            parent.AppendChild(scene_e);
        }

        private void CollectObjects(XmlDocument xml, XmlElement parent, Transform[] objects)
        {
            foreach (Transform t in objects)
            {
                // An inactive object is skipped together with its whole subtree, because its
                // children are never visited.
                if (t.gameObject.activeSelf == false) continue;

                bool hasTarget = false;
                foreach (System.Type target in _targets)
                {
                    if (t.GetComponent(target) != null)
                    {
                        hasTarget = true;
                        break;
                    }
                }

                if (hasTarget)
                {
                    XmlElement e = xml.CreateElement(MakeValidXmlName(t.name));

                    // Screen-space overlay positions are already screen pixels; other objects are
                    // projected through the canvas camera, or Camera.main when there is none.
                    Camera cameraForPositionMeasure = Camera.main;
                    bool isOverlay = false;
                    {
                        var _canvas = t.GetComponentInParent<Canvas>();
                        if (_canvas != null)
                        {
                            // The root canvas decides the render mode, so a nested canvas follows
                            // its root.
                            if (_canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
                            {
                                isOverlay = true;
                            }
                            else if (_canvas.worldCamera != null)
                            {
                                cameraForPositionMeasure = _canvas.worldCamera;
                            }
                        }
                    }

                    // With no overlay, no canvas camera and no main camera, the x and y attributes
                    // are left out.
                    if (isOverlay || cameraForPositionMeasure != null)
                    {
                        Vector3 worldToScreenPoint = isOverlay ? t.transform.position : cameraForPositionMeasure.WorldToScreenPoint(t.transform.position);
                        e.SetAttribute("x", worldToScreenPoint.x.ToString());
                        float screenHeight = isOverlay ? Screen.height : cameraForPositionMeasure.pixelHeight;
                        // Unity measures screen y from the bottom, while this y is measured from
                        // the top. For example, a point at y 1800 on a 1920-pixel screen is
                        // written as 120.
                        e.SetAttribute("y", (screenHeight - worldToScreenPoint.y).ToString());
                    }

                    RectTransform rectTransform = t.GetComponent<RectTransform>();
                    if (rectTransform != null)
                    {
                        e.SetAttribute("width", rectTransform.GetWidth().ToString());
                        e.SetAttribute("height", rectTransform.GetHeight().ToString());
                        e.SetAttribute("px", rectTransform.pivot.x.ToString());
                        e.SetAttribute("py", rectTransform.pivot.y.ToString());
                    }

                    Text text = t.GetComponent<Text>();
                
                    if (text != null)
                    {
                        e.SetAttribute("text", text.text);
                    }

                    // An object counts as clickable if it has an EventTrigger, a Button, or an
                    // Image that is a raycast target. Otherwise no clickable attribute is written,
                    // rather than a false one.
                    EventTrigger ec = t.GetComponent<EventTrigger>();
                    if (ec != null)
                        e.SetAttribute("clickable", "true");
                    else 
                    {
                        Button ec1 = t.GetComponent<Button>();
                        if (ec1 != null)
                            e.SetAttribute("clickable", "true");
                        else
                        {
                            Image im = t.GetComponent<Image>();
                            if (im != null && im.raycastTarget)
                                e.SetAttribute("clickable", "true");
                        }

                    }

                    //custom props
                    if (_customProperties != null && _customTargetTypes != null)
                    {
                        foreach (string strType in _customTargetTypes)
                        {
                            // For each resolved type and each public property it has, the value's
                            // ToString is written under the property's name. A later pair with the
                            // same name replaces an earlier value, including the built-in text
                            // attribute.
                            Type typeTarget = Type.GetType(strType);
                            if (typeTarget == null) continue;

                            foreach (string strProperty in _customProperties)
                            {
                                PropertyInfo pi = typeTarget.GetProperty(strProperty);
                                if (pi != null)
                                {
                                    Component comp = t.GetComponent(typeTarget);
                                    if (comp != null)
                                    {
                                        var propValue = pi.GetValue(comp);
                                        if (propValue != null)
                                        {
                                            e.SetAttribute(pi.Name, propValue.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }


                    parent.AppendChild(e);

                    // Recursing with the new element as parent makes the XML nesting mirror the
                    // transform hierarchy.
                    CollectObjects(xml, e, t.transform.GetChildren().ToArray());
                }
                else
                {
                    // Objects without a target still get a bare element, so their descendants keep
                    // their place in the tree.
                    XmlElement matchCaseChecker = xml.CreateElement(MakeValidXmlName(t.name));
                    parent.AppendChild(matchCaseChecker);

                    CollectObjects(xml, matchCaseChecker, t.transform.GetChildren().ToArray());
                }
            }
        }

        /// <summary>
        /// Each listed character becomes an underscore, and a leading digit gets an underscore
        /// prefix. For example, "Button (1)" becomes "Button__1_" and "2D" becomes "_2D".
        /// </summary>
        string MakeValidXmlName(string name)
        {
            string numbers = "0123456789";
            string specialChars = "() =-+~[]{}!@#$%^&*?*,.'`\";:|\\/";

            foreach (char c in specialChars)
                name = name.Replace(c, '_');

            if (numbers.IndexOf(name[0]) >= 0)
                name = '_' + name;

            return name;
        }

        private static string GetFullPath(string fileName)
        {
            return $"{Application.persistentDataPath}{Path.DirectorySeparatorChar}{FolderPath}{Path.DirectorySeparatorChar}{fileName}";
        }

        private static void SaveHierarchyToDrive(string xmlContent)
        {
            string path = GetFullPath("Hierarchy.xml");

            // The XML is re-parsed into an XDocument so that ToString produces indented text.
            // WriteAllText replaces the file on each run.
            XDocument doc = XDocument.Parse(xmlContent);
            string prettyPrintOutput = doc.ToString();

            File.WriteAllText(path, prettyPrintOutput);

            Debug.Log($"[HierarchyParser] Hierarchy saved to: {path}");
        }
    }
}
