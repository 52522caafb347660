namespace UnityEngine.Purchasing.Security {
    public class GooglePlayTangle
    {
        private static byte[] data = System.Convert.FromBase64String("ydgyPbETwKWgCEspc0J2OksA8JCzi9RQu/p0QAttGT8rceeU3EgsgEm0uK2GarncGw1shoF23WgntHVXm6YQUmC39kROqAID9pRaqlIYhu+1B4SntYiDjK8DzQNyiISEhICFhkIbP27aGFqGuh/erHyPe76gbBPLB4SKhbUHhI+HB4SEhSFGwf3FRhVHs5GrB4U0r3GyLbEEQJat6pEP8ko8eK+3mw8QfVwgXEYq1rIyCAB4BLpRXK91xW/Y9bSAoOA/POTpsrDJMH2bdp+551L2HnSJedLf64CEd6Ifkx5JdI6PJO6MuOYK59ZLA7i75dpgG8OleHnUqZxrXoZYqLZJLiA3dZjIdsTC3O1lQeo6bhpJ/2/z4CnKC8Ha6QJ2doeGhIWE");
        /// <summary>
        /// 15 entries ranging from 3 to 14.
        /// </summary>
        private static int[] order = new int[] { 10,8,4,3,10,13,8,9,12,12,11,11,13,13,14 };
        private static int key = 133;

        public static readonly bool IsPopulated = true;

        public static byte[] Data() {
        	if (IsPopulated == false)
        		return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
    }
}
