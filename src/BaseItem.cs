/*
 * Base for items with overridable unlock hooks; both virtual methods do nothing here.
 */
using UnityEngine;

namespace DigitalColoring
{
    public class BaseItem
    {
        public BaseItem()
        {
        }

        public virtual void UnlockItem()
        {
        }

        public virtual void FakeUnlock()
        {
        }
    }
}
