/*
 * Delivers click notifications to handlers on a GameObject behind one switch shared by every
 * instance: Instance gets or adds the component, handlers join OnClickEvent, and OnClick runs them
 * only while SetClickable last passed true.
 */
using UnityEngine;

namespace LanvoRix
{
    public class Clickable : MonoBehaviour
    {
        static bool _clickable = true;

        public delegate void ClickAction(GameObject target);
        public event ClickAction OnClickEvent;

        /// <summary>
        /// Reuses an existing component, so repeated calls for one object share a single set of
        /// handlers.
        /// </summary>
        public static Clickable Instance(GameObject target)
        {
            Clickable clickable = target.GetComponent<Clickable>();
            if (clickable == null)
            {
                clickable = target.AddComponent<Clickable>();
            }

            return clickable;
        }

        public static Clickable Instance(Component target)
        {
            return Instance(target.gameObject);
        }

        public static void SetClickable(bool clickable)
        {
            _clickable = clickable;
        }

        public void OnClick(GameObject target)
        {
            if (OnClickEvent != null && _clickable)
            {
                OnClickEvent(target);
            }
        }
    }
}
