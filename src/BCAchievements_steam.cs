using UnityEngine;

#if BC_STEAMWORKS
using Steamworks;
#endif

class BCAchievements_steam : MonoBehaviour
{
    class BCAchievement
    {
        public Type type;
        public string name;
        public string description;
        public bool isAchieved;
        public bool isReadyToAchieve;
        public string typeID;

        public BCAchievement(Type type, string name, string description)
        {
            this.type = type;
            this.name = name;
            this.description = description;
            this.isAchieved = false;
            this.typeID = type.ToString();
           
        }
    }

    public enum Type
    {
        //complete act2 game with mafia character
        achievement_mafia_win,

        //complete act2 game with gang character
        achievement_gang_win,

        //complete act3 prologe with police character
        achievement_police,

        //complete hacienda segment on act2 - play with mafia character
        achievement_mexico,

        //return 12 cocos to gruby - or reach end of the game
        achievement_cat,

        //join game with password and listen for it until the end of the act
        achievement_sesam,

        //hide the euro sign in the levele of the other character 
        achievement_igor,

        //open fridge on cypress in second act  mg
        achievement_fridge,

        //reach end of the game with this cockroach alive
        achievement_cockroach_alive,

        //reach end of the game with this cockroach dead
        achievement_cockroach_dead,

        //find and drug and feed 10 freaks on mushroom level
        achievement_mushroom,

        //sing in a church and the extended version
        achievement_canary,

        //type one huge and one extended message without any condition checking
        achievement_writer,

        //claim medusa despider and talk to flander about insurance
        achievement_devito,

        //join the sect with truncheon simpler dialog
        achievement_sect,

        //spin a rolette multiple times in a row
        achievement_dirk,

        //auxuliarly objects that need some work
        achievement_dog,

        //spin multiple tangos without any lose
        achievement_argentina,

        //get locked in a padded room and then claim the reward for buttons
        achievement_krank,

        //win with three different characters
        achievement_platoon,

        //just win a copule times in tetris
        achievement_topgun,

        //separate wings after starting a round with jacket
        achievement_earhart,

        //reach 100% of the gameplay
        achievement_end,

        achievement_ticket_1,

        achievement_ticket_2,

        achievement_ticket_3,

        achievement_robber_1,

        achievement_robber_2,

        achievement_robber_3,

        achievement_bribe_1,

        achievement_bribe_2,

        achievement_bribe_3
    }

    private static BCAchievement[] achievements =
    {
        new BCAchievement(Type.achievement_mafia_win,"achievement_mafia_win","achievement_mafia_win collected!"),
        new BCAchievement(Type.achievement_gang_win,"achievement_gang_win","achievement_gang_win collected!"),
        new  BCAchievement(Type.achievement_police,"achievement_police","achievement_police collected!"),
        new  BCAchievement(Type.achievement_mexico,"achievement_mexico","achievement_mexico collected!"),
        new  BCAchievement(Type.achievement_cat,"achievement_cat","achievement_cat collected!"),
        new  BCAchievement(Type.achievement_sesam,"achievement_sesam","achievement_sesam collected!"),
        new  BCAchievement(Type.achievement_igor,"achievement_igor","achievement_igor collected!"),
        new  BCAchievement(Type.achievement_fridge,"achievement_fridge","achievement_fridge collected!"),
        new  BCAchievement(Type.achievement_cockroach_alive,"achievement_cockroach_alive","achievement_cockroach_alive collected!"),
        new  BCAchievement(Type.achievement_cockroach_dead,"achievement_cockroach_dead","achievement_cockroach_dead collected!"),
        new  BCAchievement(Type.achievement_mushroom,"achievement_mushroom","achievement_mushroom collected!"),
        new  BCAchievement(Type.achievement_canary,"achievement_canary","achievement_canary collected!"),
        new  BCAchievement(Type.achievement_writer,"achievement_writer","achievement_writer collected!"),
        new  BCAchievement(Type.achievement_devito,"achievement_devito","achievement_devito collected!"),
        new  BCAchievement(Type.achievement_sect,"achievement_sect","achievement_sect collected!"),
        new  BCAchievement(Type.achievement_dirk,"achievement_dirk","achievement_dirk collected!"),
        new  BCAchievement(Type.achievement_dog,"achievement_dog","achievement_dog collected!"),
        new  BCAchievement(Type.achievement_argentina,"achievement_argentina","achievement_argentina collected!"),
        new  BCAchievement(Type.achievement_krank,"achievement_krank","achievement_krank collected!"),
        new  BCAchievement(Type.achievement_platoon,"achievement_platoon","achievement_platoon collected!"),
        new  BCAchievement(Type.achievement_topgun,"achievement_topgun","achievement_topgun collected!"),
        new  BCAchievement(Type.achievement_earhart,"achievement_earhart","achievement_earhart collected!"),
        new  BCAchievement(Type.achievement_end,"achievement_end","achievement_end collected!"),
        new  BCAchievement(Type.achievement_ticket_1,"achievement_ticket_1","achievement_ticket_1 collected!"),
        new  BCAchievement(Type.achievement_ticket_2,"achievement_ticket_2","achievement_ticket_2 collected!"),
        new  BCAchievement(Type.achievement_ticket_3,"achievement_ticket_3","achievement_ticket_3 collected!"),
        new  BCAchievement(Type.achievement_robber_1,"achievement_robber_1","achievement_robber_1 collected!"),
        new  BCAchievement(Type.achievement_robber_2,"achievement_robber_2","achievement_robber_2 collected!"),
        new  BCAchievement(Type.achievement_robber_3,"achievement_robber_3","achievement_robber_3 collected!"),
        new  BCAchievement(Type.achievement_bribe_1,"achievement_bribe_1","achievement_bribe_1 collected!"),
        new  BCAchievement(Type.achievement_bribe_2,"achievement_bribe_2","achievement_bribe_2 collected!"),
        new  BCAchievement(Type.achievement_bribe_3,"achievement_bribe_3","achievement_bribe_3 collected!")
    };

    private int[] ticketThresholds =
    {
        50, 100, 250
    };

    private int[] bribeThresholds =
    {
        10,
        20,
        50
    };

    private int[] arrestThresholds =
    {
        10,
        20,
        50
    };

    private string achievID = string.Empty;
    private bool m_bRequestedStats;
    private bool m_bStatsValid;
    private bool m_bStoreStats;

    public static void TryUnlockAchievement(string achievID)
    {
        foreach (BCAchievement ach in achievements)
        {
            if (ach.typeID == achievID)
            {
                if (ach.isAchieved)
                {
                    Debug.LogFormat("[BCAchievements] Achievement {0} is already achieved", ach.name);
                    return;
                }
                ach.isReadyToAchieve = true;
                
            }
        }
    }

    void OnEnable()
    {
        
    }

    private void SetAchievementTypes()
    {
        string achievType = string.Empty;
        for (int i = 0; i < achievements.Length; i++)
        {
            achievType = achievements[i].type.ToString();
            achievements[i].typeID = achievType;
        }
    }

    void OnDisable()
    {
        
    }

    //checking achievemnts for simple achievements -that do not run in mainthread
    private void CheckAvailableAchievements()
    {
        for (int i = 0; i < achievements.Length; i++)
        {
            achievID = achievements[i].typeID;
            if (achievements[i].isAchieved)
            {
                continue;
            }

            if (IsMechanicalAchievReady(achievements[i].type))
            {
                    TryUnlockAchievement( achievID);
            }

            if (Globals.FlagIsSet(achievID))
            {
                TryUnlockAchievement(achievID);
            }
        }

        
    }

    //check mechanicla keystat - smaller ones
    private bool IsMechanicalAchievReady(Type type)
    {
        int globals;
        //tickets
        if (type == Type.achievement_ticket_1)
        {
            globals = Globals.GetGlobals("achv_ticket");
            if (globals >= ticketThresholds[0])
            {
                return true;
            }
        }
        else if (type == Type.achievement_ticket_2)
        {
            globals = Globals.GetGlobals("achv_ticket");
            if (globals >= ticketThresholds[1])
            {
                return true;
            }
        }

        else if (type == Type.achievement_ticket_3)
        {
            globals = Globals.GetGlobals("achv_ticket");
            if (globals >= ticketThresholds[2])
            {
                return true;
            }
        }
        //bribes
        else if (type == Type.achievement_bribe_1)
        {
            globals = Globals.GetGlobals("achv_bribe");
            if (globals >= bribeThresholds[0])
            {
                return true;
            }
        }
        else if (type == Type.achievement_bribe_2)
        {
            globals = Globals.GetGlobals("achv_bribe");
            if (globals >= bribeThresholds[1])
            {
                return true;
            }
        }

        else if (type == Type.achievement_bribe_3)
        {
            globals = Globals.GetGlobals("achv_bribe");
            if (globals >= bribeThresholds[2])
            {
                return true;
            }
        }
        //arrests
        else if (type == Type.achievement_robber_1)
        {
            globals = Globals.GetGlobals("achv_arrest");
            if (globals >= arrestThresholds[0])
            {
                return true;
            }
        }
        else if (type == Type.achievement_robber_2)
        {
            globals = Globals.GetGlobals("achv_arrest");
            if (globals >= arrestThresholds[1])
            {
                return true;
            }
        }

        else if (type == Type.achievement_robber_3)
        {
            globals = Globals.GetGlobals("achv_arrest");
            if (globals >= arrestThresholds[2])
            {
                return true;
            }
        }
        return false;

    }

    private void Update()
    {
       
    }

    private void ResetAllAchievements()
    {

    }

}
