/*
 * Describes one banner and loads its picture. The constructor stores the picture location and jump
 * target fields. Init binds a UI node and fetches the image asynchronously through GlobalControl,
 * replacing the loading indicator with the picture when it arrives.
 */
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace DigitalColoring
{
    public class BannerItem
    {
        public readonly string bannerName;
        public readonly string folderName;
        public readonly string pictureName;
        /// <summary>
        /// The jump type and target names are only stored here. Nothing in this class reads them.
        /// </summary>
        public readonly BannerJumpType bannerJumpType;
        public readonly string albumName;
        public readonly string textureInfoName;
        public readonly string themeName;
        public GameObject bannerNode;

        public BannerItem(string bannerName, string folderName, string pictureName, BannerJumpType bannerJumpType, string albumName, string textureInfoName, string themeName)
        {
            this.bannerName = bannerName;
            this.folderName = folderName;
            this.pictureName = pictureName;
            this.bannerJumpType = bannerJumpType;
            this.albumName = albumName;
            this.textureInfoName = textureInfoName;
            this.themeName = themeName;
        }

        public void Init(GameObject bannerNode)
        {
            this.bannerNode = bannerNode;

            // The picture address is built by inserting folderName and pictureName unchanged.
            string pictureUrl = string.Format("https://storage.example/V2/TextureInfoFolder_v4/{0}/{1}.png", folderName, pictureName);
            Debug.Log(pictureUrl);
            GlobalControl.Instance.LoadTexture2D(string.Empty, pictureUrl,
            (string error, Texture2D texture2D) =>
            {
                if (string.IsNullOrEmpty(error))
                {
                    bannerNode.transform.Find("node_loading").gameObject.SetActive(false);
                    RawImage img_banner = bannerNode.transform.Find("img_banner").GetComponent<RawImage>();
                    img_banner.texture = texture2D;
                    img_banner.gameObject.SetActive(true);
                }
                else
                {
                    Debug.LogError(error);
                }
            });
        }
    }
}
