/*
 * Fills the street with a crowd on a timer. Each time the cooldown runs out, Update tries one
 * passerby and one spectator, within the maxPeople cap. Passersby either walk between two pool
 * spawn points or cross the screen edge to edge at a random height. StartMovement is the shared
 * last step: it links the NPC to this generator, starts its agent with a random speed and counts
 * it, or despawns it to the "People" pool when its position is off the walkmesh. The public
 * methods reuse that step for NPCs placed by other code, such as a thief's chaser. peopleNow is
 * only increased in this class.
 */
using PathologicalGames;
using UnityEngine;

public class CrowdGenerator : MonoBehaviour
{
    public Transform maxY;

    public Transform minY;

    public Transform left;

    public Transform right;

    public People people;

    public PolyNav2D walkmesh;

    public int peopleNow;

    /// <summary>
    /// In GeneratePasserby, values at or above this ratio pick spawn points and values below pick
    /// screen edges; in GenerateSpectator, values below it skip the spawn. A ratio of 0.3 gives 70%
    /// spawn-point passersby and a 70% spectator attempt rate.
    /// </summary>
    [Range(0, 1)]
    public float randomEdgeRatio = 0.5f;

    public int maxPeople = 100;

    [Range(1, 10)]
    public int cooldownMin = 1;

    [Range(1, 10)]
    public int cooldownMax = 1;

    float nextSpawnCooldown;

    void Start()
    {
        // Deactivating the object means Update never runs, so no crowd is generated.
        if (GameSettings.DisableCrowd)
        {
            gameObject.SetActive(false);
            return;
        }
    }

    /// <summary>
    /// relativeTo is ignored here; overrides can use it to choose a spawn relative to another
    /// point.
    /// </summary>
    protected virtual Transform GetRandomSpawn(Transform relativeTo)
    {
        return SpawnPointsPool.GetRandomSpawn();
    }

    void GeneratePasserby()
    {
        if (peopleNow >= maxPeople)
        {
            return;
        }

        Vector3 destPos;


        GameObject person = people.GetRandomSpectator();
        PassingNPC passingNPC = person.GetComponent<PassingNPC>();
        passingNPC.isSimplePasserby = true;

        StoryManager.AddToCrowd(person);

        if (UnityEngine.Random.value >= randomEdgeRatio)
        {
            // When taking spawn from correct transforms
            Transform spawnPosition = GetRandomSpawn(null);
            person.transform.position = spawnPosition.position;

            Transform destPosition;


            // Tries several times for a different spawn point; if the pool has only one spawn
            // point, that same point is kept.
            destPosition = GetRandomSpawn(spawnPosition);
            // Up to ten retries for a destination different from the spawn; with a single spawn
            // point the NPC is sent to the point it starts on.
            for (int attempt = 0; attempt < 10 && destPosition == spawnPosition; attempt++)
            {
                destPosition = GetRandomSpawn(spawnPosition);
            }
            destPos = destPosition.position;
            passingNPC.spawn = spawnPosition;
            passingNPC.despawn = destPosition;
        }
        else
        {
            // When taking spawn from extreme edges
            Vector3 originPos = transform.position;
            float y = UnityEngine.Random.Range(minY.position.y, maxY.position.y);
            // True means the NPC enters 20 units left of the camera view and walks to the right
            // marker's x at the same height; false is the mirror case.
            bool side = UnityEngine.Random.value > 0.5;
            if (side)
            {
                originPos = new Vector3(Game.Instance.gameCamera.viewportLeft - 20, y, 0);
                destPos = new Vector3(right.position.x, y, 0);
                passingNPC.spawn = left;
                passingNPC.despawn = right;
            }
            else
            {
                originPos = new Vector3(Game.Instance.gameCamera.viewportRight + 20, y, 0);
                destPos = new Vector3(left.position.x, y, 0);
                passingNPC.spawn = right;
                passingNPC.despawn = left;
            }
            person.transform.position = originPos;
        }

        StartMovement(passingNPC, destPos);
    }

    public void MoveLoadedPasserby(GameObject o, Vector3 destination, bool isSimplePasserby)
    {
        PassingNPC passingNPC = o.GetComponent<PassingNPC>();
        passingNPC.isSimplePasserby = isSimplePasserby;

        StoryManager.AddToCrowd(o);
        StartMovement(passingNPC, destination);
    }

    void Update()
    {
        if (nextSpawnCooldown <= 0)
        {
            GeneratePasserby();
            GenerateSpectator();
            // Random.Range with ints excludes the maximum, so min 1 and max 3 give 1 or 2 seconds,
            // then that is divided by the time-of-day frequency; equal min and max give that
            // value.
            nextSpawnCooldown = UnityEngine.Random.Range(cooldownMin, cooldownMax) / TimeOfDay.GetCrowdSpawnFrequency();
        }
        else
        {
            nextSpawnCooldown -= Time.deltaTime;
        }
    }

    protected virtual void GenerateSpectator(Transform destination = null)
    {
        if (UnityEngine.Random.value < randomEdgeRatio)
        {
            return;
        }

        if (peopleNow >= maxPeople)
        {
            return;
        }

        GameObject person = people.GetRandomSpectator();
        SpectatorNPC spectatorNPC = person.GetComponent<SpectatorNPC>();
        spectatorNPC.enabled = true;

        StoryManager.AddToCrowd(person);

        Transform spawnPosition = GetRandomSpawn(null);
        person.transform.position = spawnPosition.position;
        spectatorNPC.spawn = spawnPosition;
        if (destination)
        {
            spectatorNPC.destination = destination;
        }

        // A spectator is counted only when its spawn point lies on the walkmesh; otherwise it goes
        // straight back to the pool.
        if (walkmesh.PointIsValid(spectatorNPC.transform.position))
        {
            spectatorNPC.Init();
            peopleNow++;
        }
        else
        {
            PoolManager.Pools["People"].Despawn(spectatorNPC.transform);
        }
    }

    public virtual PassingNPC GeneratePasserby(GameObject obj, Transform start, Transform destination)
    {
        PassingNPC passingNPC = obj.GetComponent<PassingNPC>();
        StoryManager.AddToCrowd(obj);

        passingNPC.transform.position = start.position;
        passingNPC.spawn = start;
        passingNPC.despawn = destination;

        StartMovement(passingNPC, destination.position);

        return passingNPC;
    }

    public void PasserbyDestination(GameObject obj, Vector3 destination)
    {
        PassingNPC passingNPC = obj.GetComponent<PassingNPC>();

        StartMovement(passingNPC, destination);
    }

    void StartMovement(PassingNPC pbc, Vector3 destination)
    {
        pbc.generator = this;

        if (walkmesh.PointIsValid(pbc.transform.position))
        {
            pbc.agent.enabled = true;
            pbc.agent.SetDestination(destination, pbc.DestinationCallback);
            Actor actor = pbc.GetComponent<Actor>();
            // Speed is drawn between the actor's speed and 1.5 times it, so a speed of 40 walks at
            // 40 to 60.
            pbc.agent.maxSpeed = UnityEngine.Random.Range(actor.speed, actor.speed * 1.5f);
            peopleNow++;
        }
        else if (PoolManager.Pools["People"].IsSpawned(pbc.transform))
        {
            PoolManager.Pools["People"].Despawn(pbc.transform);
        }
    }
}
