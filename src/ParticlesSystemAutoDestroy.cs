/*
 * Once the particle system is no longer alive, either deactivates its object or passes it to
 * Game.instance.DestroyObject, depending on DisableSystemOnFinish.
 */
using UnityEngine;
using Bellanor;

public class ParticlesSystemAutoDestroy : MonoBehaviour
{
	ParticleSystem ps;

    public bool DisableSystemOnFinish;

	public void Start()
	{
		ps = GetComponent<ParticleSystem>();
	}
   
    
    public void Update()
	{
		if (ps && !ps.IsAlive())
		{
            if (DisableSystemOnFinish)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Game.instance.DestroyObject(gameObject);    
            }
		}
	}
}
