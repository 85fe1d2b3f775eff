// Stand-in for RenbeVik's InfinityScrollView component: Setup makes one row per index (a clone of the item
// prefab under content, placed along the scroll direction) and reloads each row's InfinityBaseItem with its index.
using System.Collections.Generic;
using UnityEngine;

namespace RenbeVik.InfinityScrollView
{
    public class InfinityScrollView : MonoBehaviour
    {
        public RectTransform content;
        public GameObject itemPrefab;
        public InfinityType type;
        public VerticalType verticalType;
        public HorizontalType horizontalType;
        public float itemSize = 100f;

        private readonly List<GameObject> rows = new List<GameObject>();

        public void Setup(int count, bool keepPosition = false)
        {
            while (itemPrefab != null && rows.Count < count)
            {
                var row = Instantiate(itemPrefab, content);
                row.SetActive(true);
                rows.Add(row);
            }
            while (rows.Count > count)
            {
                Destroy(rows[rows.Count - 1]);
                rows.RemoveAt(rows.Count - 1);
            }
            InternalReload(!keepPosition);
        }

        public void InternalReload(bool resetPosition = false)
        {
            if (resetPosition && content != null) content.anchoredPosition = Vector2.zero;
            for (var i = 0; i < rows.Count; i++)
            {
                var offset = i * itemSize;
                rows[i].transform.localPosition = type == InfinityType.Vertical
                    ? new Vector3(0f, verticalType == VerticalType.TopToBottom ? -offset : offset, 0f)
                    : new Vector3(horizontalType == HorizontalType.LeftToRight ? offset : -offset, 0f, 0f);
                var item = rows[i].GetComponent<InfinityBaseItem>();
                if (item != null) item.Reload(this, i);
            }
        }
    }
}
