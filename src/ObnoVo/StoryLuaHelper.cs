/*
 * Data holder with public fields only: a secret, a place, a school number, place produce and
 * secret lists, child names, and several damage and item caches.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    //地图故事执行时lua中的全局变量story
    public class StoryLuaHelper
    {
        public SecretData Secret;
        public string Place;
        public int School;
        public List<DropItemData> PlaceProduce;
        public List<DropItemData> PlaceHighProduce;
        public List<int> PlaceSecrets;
        public List<string> PlaceChildren;
        public List<NpcDamagePackUnit> DamageCache;
        public List<DropItemData> ItemCache;
        public List<DropItemData> ItemCache2;
        public List<DropItemData> ItemCache3;
        public List<DropItemData> ItemCache4;
        public List<DropItemData> ItemCache5;
    }
}
