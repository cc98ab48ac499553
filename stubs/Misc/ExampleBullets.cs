// Stands in for PicaVoxel's example bullets (ShmupBullet, InvadersBullet; global namespace).
using UnityEngine;

/// <summary>Init places and activates the bullet; it then moves by velocity per second and
/// deactivates itself (back to its manager's pool) after life seconds.</summary>
public abstract class ExampleBullet : MonoBehaviour
{
    private Vector3 m_Velocity;
    private float m_Life;

    public void Init(Object owner, Vector3 position, Vector3 velocity, float life)
    {
        transform.position = position;
        m_Velocity = velocity;
        m_Life = life;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        transform.position += m_Velocity * Time.deltaTime;
        m_Life -= Time.deltaTime;
        if (m_Life <= 0f)
        {
            gameObject.SetActive(false);
        }
    }
}

public class ShmupBullet : ExampleBullet
{
}

public class InvadersBullet : ExampleBullet
{
}
