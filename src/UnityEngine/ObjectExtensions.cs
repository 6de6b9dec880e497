using System;

using Object = UnityEngine.Object;

namespace UnityEngine
{
    /// <summary>
    /// Класс расширений <see cref="Object"/>
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Проверяет была ли уничтожена игровая сущность
        /// </summary>
        /// <param name="gameObject"><see cref="GameObject"/></param>
        /// <returns>
        /// True - была, иначе - нет
        /// </returns>
        public static bool IsDestroyed(this GameObject gameObject)
        {
            // A real null reference throws; a Unity object that has been destroyed but is still
            // referenced compares equal to null through Unity's overloaded ==, so this returns
            // true for it.
            if (object.ReferenceEquals(gameObject, null))
                throw new ArgumentNullException("gameObject");

            return (gameObject == null);
        }

        /// <summary>
        /// Проверяет был ли объект <see cref="Component"/> уничтожен
        /// </summary>
        /// <param name="component"><see cref="Component"/></param>
        /// <returns>
        /// True - был, иначе - нет
        /// </returns>
        public static bool IsDestroyed(this Component component)
        {
            if (object.ReferenceEquals(component, null))
                throw new ArgumentNullException("component");

            return (component == null);
        }
    }
}
