using System;
using System.Collections.Generic;

[System.Serializable]
public class DeckObjects
{
	public List<List<MySpirit>> deckList;

    public DeckObjects()
    {
		deckList = new List<List<MySpirit>>();
    }

    /// <summary>
    /// Each pool ID is looked up in the player's spirits; an ID with no match adds a null entry,
    /// keeping deck positions intact.
    /// </summary>
    public DeckObjects(List<List<int>> deckPoolIDList)
    {
		deckList = new List<List<MySpirit>>();
      	deckPoolIDList.ForEach(deck => {
			List<MySpirit> myDeck = new List<MySpirit>();
			deck.ForEach(pool_id => {
				MySpirit mySpirit = GlobalObjects.GetPlayer().spiritsArray.Find(r => r.pool_id == pool_id);
				myDeck.Add(mySpirit);
			});
			deckList.Add(myDeck);
		});
    }

	/// <summary>
	/// Swaps each entry for the player's current object with the same pool_id; a spirit no longer
	/// owned becomes null, and an entry already null stays null.
	/// </summary>
	public void UpdateDeckList()
	{
		deckList.ForEach(deck =>{
			for(int i = 0 ; i < deck.Count ; ++i)
			{
				if(deck[i] == null) continue;
				MySpirit newSpirit = GlobalObjects.GetPlayer().spiritsArray.Find(r => r.pool_id == deck[i].pool_id);

				deck[i] = newSpirit;
			}
		});
	}
}
