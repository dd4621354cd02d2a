/*
 * Resets a pooled prefab instance to its default look before reuse. The prefabsObjectType set on
 * the component picks which children are reset. For every type, the root Button then loses its
 * script-added click listeners, so a recycled item keeps no callbacks from its previous use.
 */
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DigitalColoring
{
    public class PrefabsObject : MonoBehaviour
    {
        /// <summary>
        /// Must match the prefab's hierarchy, because each case finds children by fixed path.
        /// </summary>
        public PrefabsObjectType prefabsObjectType;

        //当预设被回收时使用
        public void ItemRecycling()
        {
            switch (prefabsObjectType)
            {
                case PrefabsObjectType.item_Banner:
                    // Restores the state that BannerItem.Init changes on success: loading shown,
                    // banner image hidden.
                    transform.Find("node_loading").gameObject.SetActive(true);
                    transform.Find("img_banner").gameObject.SetActive(false);
                    break;
                case PrefabsObjectType.item_Puzzle:
                    // BroadcastMessage calls ItemRecycling on every component under mask that
                    // defines it, so those components reset themselves as well.
                    transform.Find("mask").BroadcastMessage("ItemRecycling");
                    transform.Find("mask/rawImg_completionDiagram").GetComponent<RawImage>().texture = null;
                    transform.Find("mask/rawImg_completionDiagram").gameObject.SetActive(false);
                    transform.Find("mask/node_receive").gameObject.SetActive(false);
                    transform.Find("mask/node_loading").gameObject.SetActive(true);
                    break;
                case PrefabsObjectType.item_Texture:
                    // Textures are only unassigned here, not destroyed.
                    transform.Find("mask/rawImg_historicalColoring").GetComponent<RawImage>().texture = null;
                    transform.Find("mask/rawImg_lineDraft").GetComponent<RawImage>().texture = null;
                    transform.Find("node_coloringProgress").gameObject.SetActive(false);
                    transform.Find("node_completed").gameObject.SetActive(false);
                    transform.Find("node_newIcon").gameObject.SetActive(false);
                    transform.Find("node_lock").gameObject.SetActive(false);
                    transform.Find("node_eventDate").gameObject.SetActive(false);
                    transform.Find("node_eventDate/node_receive").gameObject.SetActive(false);
                    transform.Find("node_eventDate/node_today").gameObject.SetActive(false);
                    transform.Find("node_eventDate/node_date").gameObject.SetActive(false);
                    // Find returns null when a child is absent, so these two optional children are
                    // checked before use, while the others are assumed to exist.
                    if (transform.Find("node_eventDate/node_date/node_lock") != null)
                    {
                        transform.Find("node_eventDate/node_date/node_lock").gameObject.SetActive(false);
                    }
                    if (transform.Find("node_puzzle") != null)
                    {
                        transform.Find("node_puzzle").gameObject.SetActive(false);
                    }
                    transform.Find("node_loading").gameObject.SetActive(true);
                    break;
                case PrefabsObjectType.item_Theme:
                    transform.Find("img_themeDescriptionBg/text_themeName").GetComponent<Text>().text = string.Empty;
                    GameObject img_themeBanner = transform.Find("img_themeBanner").gameObject;
                    img_themeBanner.GetComponent<RawImage>().texture = null;
                    img_themeBanner.SetActive(false);
                    break;
                default:
                    break;
            }
            // RemoveAllListeners clears listeners added from script, not persistent ones set in
            // the Inspector. Every prefab type needs a Button on its root for this call.
            GetComponent<Button>().onClick.RemoveAllListeners();
        }
    }
}
