/*
 * Integer 2D point with value equality, so two instances with the same x and y match as dictionary
 * keys and in Contains checks.
 */
namespace DigitalColoring
{
    /// <summary>
    /// 自定义int格式 Vec2结构
    /// 方便重写 Equals 和 HashCode
    /// </summary>
    public class Vec2
    {
        public int x;
        public int y;
        public Vec2()
        {

        }
        public Vec2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public override bool Equals(object obj)
        {
            Vec2 other = obj as Vec2;
            return other != null && x == other.x && y == other.y;
        }

        public override int GetHashCode()
        {
            // Combines x and then y with multiply-and-add, so (1,2) and (2,1) hash differently.
            // The fields are public, so changing a point that is used as a key breaks its lookup.
            int hashCode = 1502939027;
            hashCode = hashCode * -1521134295 + x.GetHashCode();
            hashCode = hashCode * -1521134295 + y.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            return "(" + x + "," + y + ")";
        }
    }
}
