/*
 * View root exposing a canvas relative size event for subscribers and an orientation setter whose
 * body is empty.
 */
using System;
using Assets.Scripts;
using Assets.Scripts.WebApi.Models;
using Controller;
using Core;
using DG.Tweening;
using Model;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Utils;

namespace View
{
    public class GuiRootView : ViewBase
    {
        public void SetCanvasOrientation(DeviceOrientation sessionDeviceOrientation)
        {
        }

        public event Action<Vector2> CanvasRelativeSizeUpdateEvent;
    }
}
