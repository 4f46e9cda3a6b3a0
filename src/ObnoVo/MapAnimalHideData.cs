/*
 * Plain serializable record of a time, name and grid key.
 */
using Newtonsoft.Json;

namespace ObnoVo{
	public class MapAnimalHideData
	{
		public float time;
		public string name;
		public int key;
		public MapAnimalHideData() { }
	}
}
