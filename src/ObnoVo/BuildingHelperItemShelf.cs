/*
 * Shows the first item in the shelf's bag as part of the shelf. The item is moved to the shelf's
 * tile, hidden, passed to the view with SetItem, and its own game object is deactivated. OnStep
 * does this once after loading for a restored item. OnPutDown subscribes to bag updates, so a
 * newly added item replaces the shown one. Picking up the shelf makes the shown item visible again
 * and unsubscribes.
 */
namespace ObnoVo
{
    public class BuildingHelperItemShelf : BuildingHelperBase
    {
        bool update;
        bool doing;

        public override void OnStep(float dt)
        {
            if (update || WorldMgr.Instance.IsLoading)
            {
                return;
            }
            update = true;
            if (Building.Bag.m_lisItems.Count > 0)
            {
                var item = Building.Bag.m_lisItems[0];
                if (item != null)
                {
                    // A loose item already on the shelf's tile is picked up and dropped again
                    // through the map's DropItem.
                    ItemThing oldItem = item.map.Things.GetThingAtGrid(Building.Key, g_emThingType.Item) as ItemThing;
                    if (oldItem != null)
                    {
                        oldItem.PickUp();
                        Building.world.map.DropItem(oldItem, Building.Key);
                    }
                    item.SetPostion(Building.Key);
                    item.SetHide(true);
                    Building.View.SendViewMessage("SetItem", item);
                    item.View.gameObject.SetActive(false);
                }
            }
        }

        public override void OnPutDown()
        {
            EventMgr.Instance.RegisterEvent(g_emEvent.BagUpdate, OnBagUpdate);
        }

        private void OnBagUpdate(Thing t, object[] objs)
        {
            // doing makes BagUpdate events for this shelf that arrive while the handler is running
            // return at once, including any raised by the DropItem below.
            if (t != Building || doing)
            {
                return;
            }
            ItemThing item = null;
            doing = true;
            // With more than one item, index 0 is the one shown before. It is made visible again
            // and dropped from the bag, and whatever is first afterwards is shown.
            if (Building.Bag.m_lisItems.Count > 1)
            {
                var old = Building.Bag.m_lisItems[0];
                if (old.View != null)
                {
                    old.View.gameObject.SetActive(true);
                }
                old.PickUp();
                old.SetHide(false);
                Building.Bag.DropItem(old, 0);
            }

            if (Building.Bag.m_lisItems.Count > 0)
            {
                item = Building.Bag.m_lisItems[0];
            }
            if (item != null)
            {
                item.SetPostion(Building.Key);
                item.SetHide(true);
                Building.View.SendViewMessage("SetItem", item);
                item.View.gameObject.SetActive(false);
            }
            doing = false;
        }

        public override void OnPickUp()
        {
            if (Building.Bag.m_lisItems.Count > 0)
            {
                var it = Building.Bag.m_lisItems[0];
                if (it.View != null)
                {
                    it.View.gameObject.SetActive(true);
                }
                it.PickUp();
                it.SetHide(false);
            }
            EventMgr.Instance.RemoveEvent(g_emEvent.BagUpdate, OnBagUpdate);
        }

    }
}
