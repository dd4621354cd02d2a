/*
 * Editor-creatable asset pairing a button key and name with its on and off sprites.
 */
using UnityEngine;

namespace DigitalColoring
{
    [CreateAssetMenu(fileName = "BtnImagesAsset", menuName = "ScriptableObjects/BtnImagesAsset")]
    public class BtnImagesAsset : ScriptableObject
    {
        public string btnPrimaryKey;
        public string btnName;
        public Sprite sprite_on;
        public Sprite sprite_off;
    }
}
