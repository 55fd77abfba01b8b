/*
 * Asset listing wall prefabs, indexed by WallType value in Tile.UpdateTileModel.
 */
using UnityEngine;

namespace Selmelix.Grid
{
	[CreateAssetMenu(menuName = "Sets/Wall Set")]
	public class WallPrefabSet : ScriptableObject
	{
		public GameObject[] prefabs;
	}
}
