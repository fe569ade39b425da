/*
 * Declares two contracts: a tween target driven by a completion fraction, and a text element
 * rebuilt per canvas update stage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    internal interface ITweenValue
    {
        void TweenValue(float floatPercentage);

        bool ignoreTimeScale { get; }
        float duration { get; }

        bool ValidTarget();
    }


    public interface ITextElement
    {
        Material sharedMaterial { get; }

        void Rebuild(CanvasUpdate update);

        int GetInstanceID();
    }
}
