namespace DigitalColoring
{
    /// <summary>
    /// Base of the managers: holds the GlobalControl that creates it, which forwards its Awake,
    /// Start and Update.
    /// </summary>
    public class BaseManager
    {
        protected GlobalControl globalControl;

        public BaseManager(GlobalControl globalControl)
        {
            this.globalControl = globalControl;
        }

        public virtual void Awake() { }

        public virtual void Start() { }

        public virtual void Update() { }
    }
}
