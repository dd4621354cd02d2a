/*
 * Declares two album kinds, Normal and Banner, with implicit values 0 and 1.
 */
using DigitalColoring;
using UnityEngine;
using UnityEngine.UI;

namespace DigitalColoring
{
    public enum AlbumCategory
    {
        Normal,
        Banner
    }
}
