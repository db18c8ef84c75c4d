using System.Collections.Generic;
using UnityEngine;

// A deck of cards, each drawn at random in proportion to its probability
public class NoMathDeck
{
    private List<float> mCards = new List<float>();

    public void AddCard(float inProbability)
    {
        mCards.Add(inProbability);
    }

    // inIsPutBack: true leaves the drawn card in the deck, false takes it out (its index stays, it is not drawn again)
    public int GetCard(bool inIsPutBack)
    {
        float total = 0.0f;
        for (int i = 0; i < mCards.Count; i++)
        {
            total += mCards[i];
        }

        float roll = UnityEngine.Random.Range(0.0f, total);
        float sum = 0.0f;
        int card = mCards.Count - 1;
        for (int i = 0; i < mCards.Count; i++)
        {
            sum += mCards[i];
            if (mCards[i] > 0.0f && roll <= sum)
            {
                card = i;
                break;
            }
        }

        if (!inIsPutBack)
        {
            mCards[card] = 0.0f;
        }

        return card;
    }
}
