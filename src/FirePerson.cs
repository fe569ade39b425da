/*
 * Sets a person on fire for a story event. Init takes the burn time and the fireman spawn names
 * from the event, then StartFire attaches a fire particle object above the person and arms a
 * countdown. Update counts fireDurationLeft down each frame. At zero it stops the particles, calls
 * the burnt callback once, clears it and adds a smoking effect. PutOutFire cuts the remaining time
 * to at most five seconds rather than ending the fire at once. When the event's second aux value
 * is 0, the burnt callback completes the fire event on the Fire manager.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FirePerson : MonoBehaviour, IFireObject 
{
    [HideInInspector] public bool isBurning;

    private Fire fireManager;
    private Story.Event storyEvent;
    private List<GameObject> firemanSpawns;

    /// <summary>
    /// Overwritten in Init from the event's aux values; it is measured in seconds because Update
    /// subtracts Time.deltaTime.
    /// </summary>
    private float fireDuration = 30f; //This is updated later.
    private float fireDurationLeft;
    private const float putOutFireDuration = 5f;
    private ParticleSystem fireParticle;
    private ParticleSystem smokeParticle;

    private Action<bool> OnObjectBurntCallback;

    public void Init(Fire fire, Story.Event storyEvent)
    {
        fireManager = fire;
        this.storyEvent = storyEvent;
        SetFiremanSpawns();

        //duration set based on dashboard data.
        fireDuration = storyEvent.aux[2];
        // No heat-up callback is passed, so a burning person never starts another fire object.
        StartFire(null, OnObjectBurnt);
    }

    private void OnObjectBurnt(bool isTrue)
    {
        // A nonzero second aux value leaves the fire event open after this person has burnt.
        if(storyEvent.aux[1] == 0)
        {
            fireManager.CompleteFireEvent();
        }
    }

    private void SetFiremanSpawns()
    {
        firemanSpawns = new List<GameObject>(); 
        // Names are looked up with GameObject.Find. Missing ones are logged and skipped, so an
        // index passed to GetFiremanSpawn counts only the spawns that were found.
        for(int i = 0; i < storyEvent.spawns.Count; ++i)
        {
            GameObject go = null;
            go = GameObject.Find(storyEvent.spawns[i]);
            if(go != null)
            {
                firemanSpawns.Add(go);
            }
            else
            {
                Debug.LogError("[FirePerson] There is no spawn like "+ storyEvent.spawns[i]);
            }
        }
    }

    public GameObject GetFiremanSpawn(int num)
    {
        if(num < firemanSpawns.Count)
        {
            return firemanSpawns[num];
        }
        Debug.LogError("[FirePerson] Undefined spawn with index " + num);
        return null;
    }

    /// <summary>
    /// Returns this person if it is burning.
    /// </summary>
    /// <returns>This person, or null.</returns>
    public FirePerson GetBurningPerson()
    {
        if(isBurning)
        {
            return this;
        }
        return null;
    }

    public GameObject GetObject()
    {
        return gameObject;
    }

    public void WindowBurnt()
    {
        if (OnObjectBurntCallback != null)
        {
            OnObjectBurntCallback(true);
        }
    }

    public void PutOutFire()
    {
        // For example, 20 seconds left becomes 5, while 3 seconds left stays 3.
        if(fireDurationLeft > putOutFireDuration)
        {
            fireDurationLeft = putOutFireDuration;
        }
    }

    //Start Fire from IFireObject
    public void StartFire(Action OnObjectHeatUpCallback, Action<bool> OnObjectBurntCallback)
    {
        GetComponent<Autosort>().enabled = false;
        GetComponent<SpriteRenderer>().sortingOrder = 4;

        GameObject fireGo = (GameObject) Instantiate(Resources.Load("Gameplay/FirePerson"));
        fireGo.transform.SetParent(transform);
        fireGo.transform.localScale = new Vector3(1f,1f,1f);
        // The fire object is offset 2.5 units above the person in world space, after it has been
        // parented.
        fireGo.transform.position = transform.position + new Vector3(0f,2.5f,0f);
        fireParticle = fireGo.GetComponent<ParticleSystem>();

        this.OnObjectBurntCallback = OnObjectBurntCallback;
        fireDurationLeft = fireDuration;
        isBurning = true;

        // Starts the particles half a second later. Invoke looks up the method by name, so
        // renaming HeatFire stops it from being called.
        Invoke("HeatFire", 0.5f);
    }

    private void SmokePerson()
    {
        Animator anim = GetComponent<Animator>();
        anim.speed = 1;
        anim.Play("writer_burn", -1, 0f);
    }

    private void HeatFire()
    {
        fireParticle.Play();
    }

    private void Update()
    {
        // isBurning is cleared when the countdown ends, so the burnt path below runs only once per
        // fire.
        if(!isBurning) return;

        if(fireDurationLeft > 0)
        {
            fireDurationLeft -= Time.deltaTime;
        }
        else
        {
            isBurning = false;
            fireParticle.Stop(true);
            // Called before the callback is cleared, so the burnt callback fires exactly once.
            WindowBurnt();
            OnObjectBurntCallback = null;

            AddSmoke();
        }
    }

    private void AddSmoke()
    {
        GameObject fireGo = (GameObject) Instantiate(Resources.Load("Gameplay/SmokingPerson"));
        fireGo.transform.SetParent(transform);
        fireGo.transform.localScale = new Vector3(1f,1f,1f);
        fireGo.transform.position = transform.position + new Vector3(0f,2.5f,0f);
        smokeParticle = fireGo.GetComponent<ParticleSystem>();
        smokeParticle.Play();
    }

    public bool IsBurning()
    {
        return isBurning;
    }
}
