using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;



    public class FPSCounter : MonoBehaviour
    {
        public Text fpsText;        // FPS counter text

        /// <summary>
        /// TOP_NORMAL_MARGIN_SCALE / TOP_MAX_MARGIN_SCALE - уровни высоты относительно стандартного и предельного значений.
        /// Могут быть изменены при необходимости
        /// </summary>
        private const float TOP_NORMAL_MARGIN_SCALE = 0.3f;
        private const float TOP_MAX_MARGIN_SCALE = 0.17f;
        private const float FPS_NORMAL = 60.0f;
        private const int MIN_SIZE = 100;

        private string _fpsString = string.Empty; // Содержимое текстового поля
        private float _deltaTime;
        private bool _canStart = false;
        private Queue<float> _heightsQueue;

        // Use this for initialization
        public void Start()
        {
            _canStart = true;
        }

        // Update is called once per frame
        public void Update()
        {
            if (_canStart)
            {
                // Exponential moving average that gives each new frame 10% weight. For example, an
                // average of 0.020 s and a frame of 0.010 s gives 0.019 s. Starting from zero,
                // early readings show too high an fps until the average settles.
                _deltaTime += (Time.deltaTime - _deltaTime) * 0.1f;

                // A zero average gives float Infinity, not an exception.
                float fps = 1.0f / _deltaTime;
                float ms = _deltaTime * 1000.0f; // Смешение запятой на 3 символа вправо

                // Обновление значения, отображаемого в текстовом поле
                _fpsString = string.Format("{0:0.0} ms ({1:0.} fps)", ms, fps);
                // Without a label assigned, the string is still built but not shown.
                if (fpsText != null)
                    fpsText.text = _fpsString;
            }
        }
    }
