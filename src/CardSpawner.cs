using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using MivoNor.Utils;
using DG.Tweening;
using System.Collections;

/// <summary>
/// Spawns the decks of cards into the game. Care is taken in generating
/// the location of each card to essentially create a pile of cards
/// to pick from for the game.
/// </summary>
public class CardSpawner : MonoSingleton<CardSpawner>
{
    [SerializeField]
    private GameObject cardPrefab;
    [SerializeField]
    private float radiusVariance = 20f;

    [SerializeField]
    private Vector3 spawnAround;
    [SerializeField]
    private float spawnRadius;
    [SerializeField]
    private Transform spawnParent;

    [SerializeField]
    private Vector2 spawnTimeMinMax = new Vector2(0.3f, 0.6f);

    [SerializeField]
    private GameObject table;
    [SerializeField]
    private SpriteRenderer gameBackgroundImage;

    [SerializeField]
    private float muddleAmount = 0.5f;

    private List<CardInteraction> spawnedCards;

    protected override void Init()
    {
        table.SetActive(false);
        // Zero-duration fade hides the background at once, so it can fade in later with the cards.
        gameBackgroundImage.DOFade(0, 0f);
    }

    /// <summary>
    /// Spawn a set of cards from the current RuleSet and a certain amount of kings.
    /// </summary>
    public void SpawnCards(List<Card> rules, int kings, float offScreenRadius)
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

        table.SetActive(true);

        gameBackgroundImage.DOFade(0, 0f);

        gameBackgroundImage.transform.Rotate(new Vector3(0f, 0f, Random.Range(-45f, 45f)), Space.Self);

        // Remove any cards already spawned
        foreach (Transform child in spawnParent)
        {
            Destroy(child.gameObject);
        }

        // orthographicSize is half the view height, so doubling gives full height; times aspect
        // gives full width, e.g. size 5 at 16:9 gives 10 by about 17.8.
        var orthoSize = Camera.main.orthographicSize * 2f;
        var cameraWidth = orthoSize * Camera.main.aspect;

        spawnedCards = new List<CardInteraction>();

        // Spawn a card in a radial pile
        int cardCount = rules.Count + kings;
        for (int i = 0; i < cardCount; i++)
        {
            GameObject newCard = Instantiate(cardPrefab, spawnParent);

            // Unit direction for card i, spreading cards evenly round a full circle; with 40 cards
            // each step is 9 degrees.
            Vector3 orbitPosition = new Vector3(Mathf.Cos((float)i / cardCount * Mathf.PI * 2f), Mathf.Sin((float)i / cardCount * Mathf.PI * 2f), 0);
            float randRadius = Random.Range(-radiusVariance, radiusVariance);

            float rand = Random.Range(0f, 1f);
            Vector2 randForce = Random.insideUnitCircle * muddleAmount;
            
            Vector3 finalPosition = spawnAround + orbitPosition * (spawnRadius + randRadius) + new Vector3(randForce.x, randForce.y, 0);

            // Cards start further out along the same direction by offScreenRadius, so the slide-in
            // runs straight toward the pile.
            newCard.transform.position = spawnAround + orbitPosition * (spawnRadius + randRadius + offScreenRadius);

            // Start and end share one random z in 0 to 1, so overlap order stays fixed while the
            // card moves.
            finalPosition = new Vector3(finalPosition.x, finalPosition.y, rand);
            newCard.transform.position = new Vector3(newCard.transform.position.x, newCard.transform.position.y, rand );

            // Only x is clamped to half the camera width; a target past the side edge is pulled
            // back onto it, while y is left unclamped.
            if (Mathf.Abs(finalPosition.x) > cameraWidth / 2f)
            {
                finalPosition = new Vector3(cameraWidth/2f * Mathf.Sign(finalPosition.x), finalPosition.y, finalPosition.z);
            }

            // Rotates the card to be radial but then we add in a little extra variation randomness by Random.Range(-15f, 15f)
            newCard.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(newCard.transform.position.y - spawnAround.y, newCard.transform.position.x - spawnAround.x) * Mathf.Rad2Deg + 90f + Random.Range(-15f, 15f));

            CardInteraction cardIntr = newCard.GetComponent<CardInteraction>();
            // actualCards holds rules plus kings, so indexing by i matches cardCount as long as
            // rules is not changed during the call.
            cardIntr.Init(actualCards[i], finalPosition);

            spawnedCards.Add(cardIntr);
        }
    }

    public void AnimateInCards()
    {
        StartCoroutine(CR_AnimateCards());
    }

    IEnumerator CR_AnimateCards()
    {
        // Waits one frame so cards just spawned have run their setup before tweens start.
        yield return null;

        AudioController.Instance.CardSlide(true);

        for (int i = 0; i < spawnedCards.Count; i++)
        {
            spawnedCards[i].transform.DOMove(spawnedCards[i].StartPosition, Random.Range(spawnTimeMinMax.x, spawnTimeMinMax.y)).SetEase(Ease.OutExpo);
            // Marks every card as moving so CardInteraction can tell a slide-in from a player
            // drag.
            spawnedCards[i].IsSlidingIn = true;
        }

        gameBackgroundImage.DOFade(1, 0.33f).SetDelay(0.7f).SetEase(Ease.InOutCubic);

        // Waiting the maximum slide time means every tween, whose duration is at most this, has
        // finished before the flags clear and the sound stops.
        yield return new WaitForSeconds(spawnTimeMinMax.y);

        AudioController.Instance.CardSlide(false);

        for (int i = 0; i < spawnedCards.Count; i++)
        {
            spawnedCards[i].IsSlidingIn = false;
        }
    }

    public void ClearCards()
    {
        foreach (Transform child in spawnParent)
        {
            Destroy(child.gameObject);
        }

        gameBackgroundImage.DOFade(0, 0f);

        table.SetActive(false);
    }
}
