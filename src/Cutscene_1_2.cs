/*
 * Idles in Initialized until ChangeState selects Setup. Setup moves this object to the
 * "cutscene_mike" spawn point and starts the "e_01_mike_death" conversation on
 * Game.Instance.PC.AvatarTransform's GameObject.
 */
using UnityEngine;
using Prime31.StateKitLite;

public enum Cutscene_1_2_States { Initialized, Setup }

public class Cutscene_1_2 : StateKitLite<Cutscene_1_2_States> {
    protected override void Awake() {
        base.Awake();

        initialState = Cutscene_1_2_States.Initialized;
    }

    public void ChangeState(Cutscene_1_2_States state) {
        currentState = state;
    }

    void Setup_Enter() {
        Transform spawn = SpawnPointsPool.GetSpawn("cutscene_mike");
        this.transform.position = new Vector3(spawn.position.x, spawn.position.y, 0);
        Game.Instance.conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, "e_01_mike_death");
    }
}
