/*
 * Pools ShmupBullet objects the same way as the invaders manager: fifty are made in Start and
 * handed out through Spawn, reached through the static Instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ShmupBulletManager : MonoBehaviour {

	public static ShmupBulletManager Instance;
	
	public Object BulletPrefab;
	public List<ShmupBullet> Bullets;
	const int MAX_BULLETS = 50;
	
	void Start() {
		if (Instance == null) {
			Instance = this;
		} else {
			Destroy(gameObject);
		}
		
		// create a bunch of bullets
		for (int i = 0; i < MAX_BULLETS; i++) {
			
			ShmupBullet bullet = ((GameObject)Instantiate( BulletPrefab )).GetComponent<ShmupBullet>();
			// Parenting keeps the pooled bullets grouped under the manager.
			bullet.transform.parent = transform;
			bullet.gameObject.SetActive( false );
			Bullets.Add( bullet );
			
		}
	}
	
	void Update() {
		
	}
	
	public void Spawn( Object owner, Vector3 position, Vector3 velocity, float life) {
		
		// find an unused bullet
		ShmupBullet bullet = Bullets.FirstOrDefault( bul => !bul.gameObject.activeSelf );	
		
		// check for a viable bullet
		if (bullet) {
			// set the position
			bullet.Init( owner, position, velocity, life);
		}
	
	}
				
}
