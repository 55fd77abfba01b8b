/*
 * Lets a placed interactable supply power within a radius, show that radius and its links, and
 * sometimes explode. Awake registers the generator in a static list, attaches a scaled range
 * marker and schedules TryBreak to repeat; Update shows the marker while the object is being
 * placed or is selected and, while selected, draws lines to each interactable in range that needs
 * power. Each TryBreak asks the attached interactable to break and, only if it does, rolls an
 * explosion chance that grows with how many powered objects share the area.
 */
using Selmelix.Actors;
using UnityEngine;
using System.Collections.Generic;

namespace Selmelix.Interactables
{
    [RequireComponent(typeof(Interactable))]
    [RequireComponent(typeof(LineRenderer))]
    public class Generator : MonoBehaviour
    {
        public GameObject rangePrefab;
        public StatExplosion m_explosion;

        public Material poweredMaterial;
        public Material unpoweredMaterial;
        public Material rangePoweredMaterial;
        public Material rangeUnpoweredMaterial;

        public Interactable AttachedInteractable { get; private set; }

        public bool IsBroken { get { return AttachedInteractable.isBroken; } }

        public bool DebugDraw { get { return m_debugDraw; } }

        public float Range { get { return m_range; } }


        [SerializeField]
        private float m_explosionChancePerPoweredObject = 0.05f;
        [SerializeField]
        private int m_interactablesBeforeExplodable = 10;

        [SerializeField]
        private bool m_debugDraw;

        [SerializeField]
        private float m_range = 15;

        [SerializeField]
        private float m_breakTimer = 10;



        private GameObject m_rangePrefabInstance;


        /// <summary>
        /// Every awake generator, added in Awake and removed in OnDestroy.
        /// </summary>
        public static List<Generator> s_Generators = new List<Generator>();

        public GameObject explosionPrefab;
        private LineRenderer lr;



        private void OnValidate()
        {
            // A negative range is flipped, so -15 becomes 15.
            if (m_range < 0)
                m_range = -m_range;

            if (m_rangePrefabInstance)
            {
                m_rangePrefabInstance.transform.localScale.Scale(new Vector3(m_range, 1, m_range));
            }
        }

        // Use this for initialization
        void Awake()
        {
            s_Generators.Add(this);

            AttachedInteractable = GetComponent<Interactable>();

            lr = GetComponent<LineRenderer>();

            if (rangePrefab)
            {
                m_rangePrefabInstance = Instantiate(rangePrefab);
                m_rangePrefabInstance.transform.parent = transform;
                // The marker is scaled by the range on x and z and centred on the generator,
                // keeping its own height.
                m_rangePrefabInstance.transform.localScale = new Vector3(m_range, 1, m_range);
                m_rangePrefabInstance.transform.localPosition = Vector3.zero;
            }

            // TryBreak first runs 0.1 seconds after Awake and then every m_breakTimer seconds,
            // using the value read here.
            InvokeRepeating("TryBreak", 0.1f, m_breakTimer);
        }

        void OnDestroy()
        {
            s_Generators.Remove(this);
        }

        // Update is called once per frame
        void Update()
        {

            if (m_rangePrefabInstance)
            {
                if (AttachedInteractable.IsBeingPlaced || AttachedInteractable.IsSelected)
                {
                    m_rangePrefabInstance.SetActive(true);
                    // Rescaling each frame lets range changes show on the marker.
                    m_rangePrefabInstance.transform.localScale = new Vector3(m_range, 1, m_range);

                }
                else
                {
                    m_rangePrefabInstance.SetActive(false);
                }

            }

            if (AttachedInteractable.IsSelected)
            {
                lr.enabled = true;

                if (IsBroken)
                {
                    lr.material = unpoweredMaterial;
                    // The range instance is optional, as in the placement check above.
                    if (m_rangePrefabInstance) m_rangePrefabInstance.GetComponent<Renderer>().material = rangeUnpoweredMaterial;
                }
                else
                {
                    lr.material = poweredMaterial;
                    if (m_rangePrefabInstance) m_rangePrefabInstance.GetComponent<Renderer>().material = rangePoweredMaterial;
                }

                lr.positionCount = 0;

                List<Interactable> poweredObjects = new List<Interactable>();

                // Links go to every other registered interactable that needs power and lies within
                // m_range, the boundary distance included.
                for (int i = Interactable.s_Interactables.Count - 1; i >= 0; i--)
                {
                    if (Interactable.s_Interactables[i] != AttachedInteractable)
                    {
                        if (Interactable.s_Interactables[i].RequiresPower)
                        {
                            if (m_range >= Vector3.Distance(transform.position, Interactable.s_Interactables[i].transform.position))
                            {
                                poweredObjects.Add(Interactable.s_Interactables[i]);
                            }
                        }
                    }
                }

                // The line runs out to each target and back through the generator, so three
                // targets give six positions: generator, target 1, generator, target 2, generator,
                // target 3.
                lr.positionCount = poweredObjects.Count * 2;

                for (int i = 0; i < poweredObjects.Count; i++)
                {
                    lr.SetPosition(i * 2, transform.position);
                    lr.SetPosition(i * 2 + 1, poweredObjects[i].transform.position);
                }
            }
            else if (lr)
            {
                lr.enabled = false;
            }
        }

        private void TryBreak()
        {
            // The && short-circuits, so the area is only scanned when the interactable actually
            // breaks.
            if (AttachedInteractable.TryBreak() && TryExplosion())
            {
                m_explosion.SetRadius(m_range);
                Instantiate(explosionPrefab, transform.position + Vector3.up, Quaternion.identity);
                // Turning the explosion object off and on again fires its disable and enable
                // callbacks even if it was already active.
                m_explosion.gameObject.SetActive(false);
                m_explosion.gameObject.SetActive(true);
            }
        }

        public bool TryExplosion()
        {

            //Length of all objects that have been affected.
            Collider[] colliders = Physics.OverlapSphere(transform.position, m_range);

            int powered_objects = 0;
            int generator_objects = 0;
            foreach (Collider collider in colliders)
            {

                Interactable obj = collider.GetComponent<Interactable>();

                //Check for a valid interactable object that can also expericence power.
                if (obj && obj.RequiresPower)
                {

                    powered_objects++;
                }

                Generator generator = collider.GetComponent<Generator>();

                if (generator)
                {
                    generator_objects++;
                }
            }

            //Score = num_powered obj * 0.05 / num_generator obj
            float explosion_chance = powered_objects * m_explosionChancePerPoweredObject / generator_objects;


            //Threshold checking: fewer powered objects than the minimum never explode
            if (powered_objects < m_interactablesBeforeExplodable)
            {
                // With the default settings, 20 powered objects and 2 generators give 20 * 0.05 /
                // 2 = 0.5, while 9 powered objects fall under the threshold of 10 and give 0.
                explosion_chance = 0;
            }



            //Perc test
            if (Random.value < explosion_chance)
            {
                // Random.value is uniform over 0..1, so a chance of 0.5 passes about half the
                // time.
                return true;
            }

            return false;
        }
    }
}
