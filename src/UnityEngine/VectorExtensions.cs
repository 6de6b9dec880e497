namespace UnityEngine
{
    /// <summary>
    /// Класс, расширяющий возможности классов <see cref="Vector2"/> и <see cref="Vector3"/>
    /// </summary>
    public static class VectorExtensions
    {
        /// <summary>
        /// Устанавливает X-координату двумерного вектора
        /// </summary>
        /// <param name="vector">Вектор</param>
        /// <param name="value">Значение</param>
        /// <returns>
        /// Вектор с установленной X-координатой
        /// </returns>
        public static Vector2 SetX(this Vector2 vector, float value)
        {
            // Vector2 is a struct, so only the copy changes; the caller must use the return value,
            // e.g. p = p.SetX(0).
            vector.x = value;
            return vector;
        }

        /// <summary>
        /// Устанавливает Y-координату двумерного вектора
        /// </summary>
        /// <param name="vector">Вектор</param>
        /// <param name="value">Значение</param>
        /// <returns>
        /// Вектор с установленной Y-координатой
        /// </returns>
        public static Vector2 SetY(this Vector2 vector, float value)
        {
            vector.y = value;
            return vector;
        }

        /// <summary>
        /// Устанавливает X и Y координаты двумерного вектора
        /// </summary>
        /// <param name="vector">Вектор</param>
        /// <param name="x">X-координата</param>
        /// <param name="y">Y-координата</param>
        /// <returns>
        /// Вектор с установленными X и Y координатами
        /// </returns>
        public static Vector2 Set(this Vector2 vector, float x, float y)
        {
            vector.x = x;
            vector.y = y;
            return vector;
        }

        /// <summary>
        /// Устанавливает X-координату трехмерного вектора
        /// </summary>
        /// <param name="vector">Вектор</param>
        /// <param name="value">Значение</param>
        /// <returns>
        /// Вектор с установленной X-координатой
        /// </returns>
        public static Vector3 SetX(this Vector3 vector, float value)
        {
            // Returns a changed copy; transform.position.SetX(1) alone does not move the transform
            // until the result is assigned back.
            vector.x = value;
            return vector;
        }

        /// <summary>
        /// Устанавливает Y-координату трехмерного вектора
        /// </summary>
        /// <param name="vector">Вектор</param>
        /// <param name="value">Значение</param>
        /// <returns>
        /// Вектор с установленной Y-координатой
        /// </returns>
        public static Vector3 SetY(this Vector3 vector, float value)
        {
            vector.y = value;
            return vector;
        }

        /// <summary>
        /// Устанавливает Z-координату трехмерного вектора
        /// </summary>
        /// <param name="vector">Вектор</param>
        /// <param name="value">Значение</param>
        /// <returns>
        /// Вектор с установленной Z-координатой
        /// </returns>
        public static Vector3 SetZ(this Vector3 vector, float value)
        {
            vector.z = value;
            return vector;
        }

        /// <summary>
        /// Устанавливает X,Y и Z координаты трехмерного вектора
        /// </summary>
        /// <param name="vector">Вектор</param>
        /// <param name="x">X-координата</param>
        /// <param name="y">Y-координата</param>
        /// <param name="z">Z-координата</param>
        /// <returns>
        /// Вектор с установленными X,Y и Z-координатами
        /// </returns>
        public static Vector3 Set(this Vector3 vector, float x, float y, float z)
        {
            // Same as new Vector3(x, y, z); kept for chaining with the other setters.
            vector.x = x;
            vector.y = y;
            vector.z = z;
            return vector;
        }
    }
}
