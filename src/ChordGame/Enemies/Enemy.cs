/*
 * Base enemy health: Start fills currentHealth from the inspector maxHealth, TakeDamage subtracts
 * and calls Die once health reaches 0 or below, and Die removes the GameObject; subclasses can
 * override all three.
 */
using UnityEngine;

namespace ChordGame.Enemies
{
    public class Enemy : MonoBehaviour
    {
        [SerializeField] protected float maxHealth = 100f;
        protected float currentHealth;

        protected virtual void Start()
        {
            currentHealth = maxHealth;
        }

        public virtual void TakeDamage(float damage)
        {
            currentHealth -= damage;
            
            if (currentHealth <= 0)
            {
                Die();
            }
        }

        protected virtual void Die()
        {
            Destroy(gameObject);
        }

        public float GetCurrentHealth() => currentHealth;
        public float GetMaxHealth() => maxHealth;
    }
}
