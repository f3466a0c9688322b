// Stand-in for Unity's UnityEngine.UI (Unity is the host and is not rebuilt here): a Text prints
// each new text with its object's name, as the screen would show it.
using System;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        private string _text;

        public string text
        {
            get => _text;
            set
            {
                if (_text == value)
                    return;
                _text = value;
                Console.WriteLine(gameObject.name + ": \"" + value + "\"");
            }
        }
    }

    public class Slider : Component
    {
        private float _value;
        public float maxValue = 1f;

        public float value
        {
            get => _value;
            // Floor fixed at 0; Unity's uses minValue.
            set => _value = Math.Clamp(value, 0f, maxValue);
        }
    }
}
