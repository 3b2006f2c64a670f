using UnityEngine;

namespace Code
{
    public class CursorService : MonoBehaviour
    {
        /// <summary>
        /// Runs on load so the cursor is hidden and locked from the first frame. The static methods
        /// let other scripts change it without holding a reference.
        /// </summary>
        private void Awake()
        {
            Hide();
            Lock();
        }

        /// <summary>
        /// Returns the cursor to visibility.
        /// </summary>
        public static void Display()
        {
            Cursor.visible = true;
        }

        /// <summary>
        /// Hides the cursor.
        /// </summary>
        public static void Hide()
        {
            Cursor.visible = false;
        }

        /// <summary>
        /// Locks the cursor to the center of the screen.
        /// </summary>
        public static void Lock()
        {
            Cursor.lockState = CursorLockMode.Locked;
        }

        /// <summary>
        /// Unlocks the cursor, allowing it to move accross the screen freely.
        /// </summary>
        public static void Unlock()
        {
            // Does not change visibility, so call Display as well if the cursor should show.
            Cursor.lockState = CursorLockMode.None;
        }
    }
}
