/*
 * Cycles the attached Text through _texts in order while enabled, waiting a random time between
 * _minTimeToChange and _maxTimeToChange before each change.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Platform.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Platform.Loader.Scripts
{
    [RequireComponent(typeof(Text))]
    public class LoadingComments : MonoBehaviour
    {
        [SerializeField] float _minTimeToChange;
        [SerializeField] float _maxTimeToChange;
        [SerializeField] List<string> _texts;

        private int _currentIndex;

        private Text _target;
        /// <summary>
        /// The Text is looked up once, on first use.
        /// </summary>
        private Text Target => _target ?? (_target = GetComponent<Text>());

        private Coroutine _disposer;

        private void OnEnable()
        {
            // Each enable starts a new loop. _currentIndex persists, so the texts continue from
            // where they stopped.
            _disposer = StartCoroutine(UpdateText());
        }

        private void OnDisable()
        {
            if (_disposer != null)
            {
                StopCoroutine(_disposer);
            }
        }

        IEnumerator UpdateText()
        {
            while (true)
            {
                var comment = GetComment();
                Target.SetTextSafe(comment);
                // UnityEngine.Random is used here. Its float Range can return either bound.
                yield return new WaitForSeconds(Random.Range(_minTimeToChange, _maxTimeToChange));
            }
        }

        string GetComment()
        {
            // An empty or missing list shows empty text on every cycle.
            if (_texts == null || _texts.Count == 0)
            {
                return string.Empty;
            }

            // Wraps after the last entry. It also covers a list that shrank while the index
            // pointed past its end.
            if (_currentIndex >= _texts.Count || _currentIndex < 0)
            {
                _currentIndex = 0;
            }

            // Returns the current entry, then advances. Example: with 3 texts at index 2, the
            // third text is returned, the index becomes 3, and the next call wraps to 0.
            return _texts[_currentIndex++];
        }
    }
}
