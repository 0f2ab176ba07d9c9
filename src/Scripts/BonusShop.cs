/*
 * Sells one-use bonuses. BuyItem checks coins and applies a gun shot or a ball change scaled by
 * the current level. It then records the use, deducts the price, refreshes the power sliders and
 * hides the side menu. Missing coins open the money shop instead.
 */
using UnityEngine;

public class BonusShop : MonoBehaviour {

    public GunControl gun;

    public GameObject itemsHolder;
    GameObject balls;


    SideMenu sideMenu;

    BonusItem[] items;

    void Start ()
    {
        sideMenu = GetComponent<SideMenu>();
        balls = GameObject.FindGameObjectWithTag("BallsInGame");
        items = itemsHolder.GetComponentsInChildren<BonusItem>();
        // The sliders are first filled 0.2 s after Start.
        Invoke("UpdateItemsPower", 0.2f);
    }

    void UpdateItemsPower()
    {
        // Levels are divided by 9, so level 9 fills a slider and level 3 shows a third. The first
        // item found is treated as the gun entry and the second as the ball entry.
        items[0].SetPower(GlobalCtrl.instance.GetGunLvl() / 9f);
        items[1].SetPower(GlobalCtrl.instance.GetBallLvl() / 9f);
    }

    public void BuyItem(BonusItem item)
    {
        GlobalCtrl.instance.CheckCoins();
        if (item.price <= GlobalCtrl.instance.saveData.coins)
        {
            switch (item.itemType)
            {
                case BonusItem.ItemType.ball:
                    UseBall(item.prefab, GlobalCtrl.instance.GetBallLvl());
                    GlobalCtrl.instance.BallUsed();
                    break;
                case BonusItem.ItemType.gun:
                    UseGun(item.prefab, GlobalCtrl.instance.GetGunLvl());
                    GlobalCtrl.instance.GunUsed();
                    break;
            }
            GlobalCtrl.instance.AddCoins(-item.price);
            UpdateItemsPower();
            sideMenu.Hide();
        }
        else
        {
            GlobalCtrl.instance.ShowMoneyShop();
        }
    }

    void UseGun(GameObject prefab, int lvl)
    {
        // Fire strength grows by 0.2 per level: level 3 gives 1.6.
        gun.Fire(1f + 0.2f * lvl);
    }

    void UseBall(GameObject prefab, int lvl)
    {
        BallScript[] ballScripts = balls.transform.GetComponentsInChildren<BallScript>();
        for (int i = 0; i < ballScripts.Length; i++)
        {
            // Every ball currently under the BallsInGame object gets the prefab, with 0.1 per
            // level passed as the second value.
            ballScripts[i].BallChange(prefab, 0.1f * lvl);
        }

    }

}
