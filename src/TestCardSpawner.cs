using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A temporary spawner used for testing. Used to pre-spawn
/// a bunch of cards at a certain location, can also be
/// called to generate cards from a ruleset.
/// </summary>
public class TestCardSpawner : MonoBehaviour
{
    [SerializeField]
    private GameObject cardPrefab;
    [SerializeField]
    private float radiusVariance = 20f;
    [SerializeField]
    private int testSpawnAmount = 10;

    [SerializeField]
    private Vector3 spawnAround;
    [SerializeField]
    private float spawnRadius;
    [SerializeField]
    private Transform spawnParent;

    [SerializeField]
    private bool allowTestSpawn;

    // Use this for initialization
    protected void Start()
    {
        // Pre-spawning only happens when enabled in the inspector, so this component can stay in a
        // scene unused.
        if (allowTestSpawn)
        {
            // Remove any cards already spawned
            foreach (Transform child in spawnParent)
            {
                Destroy(child.gameObject);
            }

            for (int i = 0; i < testSpawnAmount; i++)
            {
                GameObject newCard = Instantiate(cardPrefab, spawnParent);

                // Evenly spaced round a circle with a random radius per card, for example
                // testSpawnAmount 10 gives 36 degrees apart.
                newCard.transform.position = spawnAround + new Vector3(Mathf.Cos((float)i / testSpawnAmount * Mathf.PI * 2f), Mathf.Sin((float)i / testSpawnAmount * Mathf.PI * 2f), 0) * (spawnRadius + Random.Range(-radiusVariance, radiusVariance));
                // Rotates the card to be radial but then we add in a little extra variation randomness by Random.Range(-15f, 15f)
                newCard.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(newCard.transform.position.y - spawnAround.y, newCard.transform.position.x - spawnAround.x) * Mathf.Rad2Deg + 90f + Random.Range(-15f, 15f));
            }
        }
    }

    public void SpawnCards(List<Card> rules, int kings)
    {
        List<Card> actualCards = new List<Card>();

        actualCards.AddRange(rules);

        // Generate a set of kings to add into the deck
        for (int i = 0; i < kings; i++)
        {
            actualCards.Add(CardManager.Instance.KingCard);
        }

        // Shuffle the deck 
        actualCards.Shuffle();

        // Remove any cards already spawned
        foreach (Transform child in spawnParent)
        {
            Destroy(child.gameObject);
        }

        // Spawn a card in a radial pile
        int cardCount = rules.Count + kings;
        for (int i = 0; i < cardCount; i++)
        {
            GameObject newCard = Instantiate(cardPrefab, spawnParent);

            // Unlike the main spawner, cards appear directly in place with no off-screen start or
            // depth variation.
            newCard.transform.position = spawnAround + new Vector3(Mathf.Cos((float)i / cardCount * Mathf.PI * 2f), Mathf.Sin((float)i / cardCount * Mathf.PI * 2f), 0) * (spawnRadius + Random.Range(-radiusVariance, radiusVariance));
            // Rotates the card to be radial but then we add in a little extra variation randomness by Random.Range(-15f, 15f)
            newCard.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(newCard.transform.position.y - spawnAround.y, newCard.transform.position.x - spawnAround.x) * Mathf.Rad2Deg + 90f + Random.Range(-15f, 15f));

            // Set the text, in this case it's just the rule
            newCard.GetComponent<CardInteraction>().Init(actualCards[i], newCard.transform.position);
        }
    }
}
