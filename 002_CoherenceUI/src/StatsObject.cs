/*
 * SetData computes the minimum, maximum and mean of a sample list, writes them with formatString,
 * and draws the samples as a one-row grayscale texture on the material.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Coherence.UI
{
    [RequireComponent(typeof(Image))]
    public class StatsObject : MonoBehaviour
    {
        public Text maxValue;
        public Text minValue;
        public Text averageValue;
        public Material material;
        /// <summary>
        /// The standard "N3" format gives three decimals with group separators, for example 1234.5
        /// becomes "1,234.500" in an invariant-style culture.
        /// </summary>
        public string formatString = "N3";

        private Texture2D texture;

        public void SetData(List<float> data)
        {
            if (data == null || data.Count == 0)
            {
                // With null or empty data, the previous labels and texture stay as they were.
                return;
            }

            float max = Mathf.NegativeInfinity;
            float min = Mathf.Infinity;
            float average = 0;

            for (int i = 0; i < data.Count; i ++)
            {
                if (data[i] < min)
                {
                    min = data[i];
                }

                if (data[i] > max)
                {
                    max = data[i];
                }

                average += data[i];
            }

            // The sum is divided by the count here, which is never zero because empty lists return
            // early.
            average /= data.Count;

            minValue.text = min.ToString(formatString);
            maxValue.text = max.ToString(formatString);
            averageValue.text = average.ToString(formatString);

            // One pixel per sample in a single-row texture; point filtering keeps samples from
            // blending. The texture of the previous call is destroyed first.
            if (texture != null)
            {
                Destroy(texture);
            }

            texture = new Texture2D(data.Count, 1);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Point;

            for (int i = 0; i < data.Count; i++)
            {
                // Each sample is normalised to 0..1 between min and max. For data 10, 20 and 30
                // the pixels are 0, 0.5 and 1. When all samples are equal, every pixel is 0, which
                // is black.
                float value = max > min ? Mathf.Clamp01((data[i] - min) / (max - min)) : 0f;
                texture.SetPixel(i, 0, new Color(value, value, value));
            }

            texture.Apply();

            // The new texture replaces the destroyed one on the shared material.
            material.mainTexture = texture;
        }
    }
}
