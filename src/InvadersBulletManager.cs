/*
 * Keeps a pool of InvadersBullet objects that are built once in Start and handed out through
 * Spawn, which callers reach through the static Instance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class InvadersBulletManager : MonoBehaviour {

	public static InvadersBulletManager Instance;
	
	public Object BulletPrefab;
	public List<InvadersBullet> Bullets;
	/// <summary>
	/// The pool size is fixed, so once all 50 bullets are active, further Spawn calls do nothing.
	/// </summary>
	const int MAX_BULLETS = 50;
	
	void Start() {
		if (Instance == null) {
			Instance = this;
		} else {
			Destroy(gameObject);
		}
		
		// create a bunch of bullets
		for (int i = 0; i < MAX_BULLETS; i++) {
			
			InvadersBullet bullet = ((GameObject)Instantiate( BulletPrefab )).GetComponent<InvadersBullet>();
			bullet.transform.parent = transform;
			// Starting inactive marks each bullet as free, since Spawn picks bullets by that flag.
			bullet.gameObject.SetActive( false );
			Bullets.Add( bullet );
			
		}
	}
	
	void Update() {
		
	}
	
	public void Spawn( Object owner, Vector3 position, Vector3 velocity, float life) {
		
		// find an unused bullet
		InvadersBullet bullet = Bullets.FirstOrDefault( bul => !bul.gameObject.activeSelf );	
		
		// check for a viable bullet
		if (bullet) {
			// set the position
			bullet.Init( owner, position, velocity, life);
		}
	
	}
}
