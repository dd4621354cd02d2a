/*
 * Base for UI panels that show and hide through a CanvasGroup, turning alpha and raycast blocking
 * on in OnEnter/OnResume and off in OnPause/OnExit. OnPause and OnExit then call the overridable
 * RecyclingResources hook. Pressing Escape calls GoBack. PanelInit hands in the GlobalControl and
 * UIManager references, so it has to run before subclasses use them.
 */
using UnityEngine;

namespace DigitalColoring{
    public class BasePanel : MonoBehaviour
    {
        protected GlobalControl globalControl;
        protected UIManager uIManager;
        protected CanvasGroup canvasGroup;

        public virtual void  Awake(){
	    // Reuses an existing CanvasGroup or adds one, so the lifecycle methods have one to set.
	    // Subclasses that override Awake must call the base version, or canvasGroup stays null.
	    canvasGroup = gameObject.GetComponent<CanvasGroup>()==null?gameObject.AddComponent<CanvasGroup>():gameObject.GetComponent<CanvasGroup>();
        }
        public virtual void Start(){

        }
        public virtual void Update(){
                // Subclasses that override Update without calling the base version lose this
                // Escape handling.
                if (Input.GetKeyDown(KeyCode.Escape)){
                        GoBack();
                }

        }
        public virtual void OnEnter(){
                canvasGroup.alpha = 1;
                canvasGroup.blocksRaycasts = true;
        }
        public virtual void OnPause(){
                canvasGroup.alpha = 0;
                canvasGroup.blocksRaycasts = false;
                RecyclingResources();
        }
        public virtual void OnResume(){
                canvasGroup.alpha = 1;
                canvasGroup.blocksRaycasts = true;
        }
        public virtual void OnExit(){
                canvasGroup.alpha = 0;
                canvasGroup.blocksRaycasts = false;
                RecyclingResources();

        }

        public virtual void RecyclingResources(){

        }
        public virtual void GoBack(){

        }
        public void PanelInit(GlobalControl globalControl,UIManager uIManager){
                this.globalControl = globalControl;
                this.uIManager = uIManager;
        }
    }
}
