using System;
using System.Collections;
using System.Collections.Generic;
using TorveLix.Perudo.Game.Sound;
using quarefen.tools;
using UnityEngine;

namespace TorveLix.Perudo.Game.Graphics
{
    public class PlayerGraphic : MonoBehaviour
    {
        public int id { get; private set; }
        public string playerName { get; private set; }

        [SerializeField] private CupGraphic cup;
        public CupGraphic Cup => cup;
        
        [SerializeField] private PlayerPositionForUI uiPos;
        public PlayerPositionForUI PositionForUI => uiPos;

        [SerializeField] private Transform dicesParent;
        public Transform DicesParent => dicesParent;

        [SerializeField] private List<DieGraphic> dice;
        private List<DieGraphic> availableDice;
        private List<DieGraphic> lostDice;
        
        [SerializeField] private Transform revealCamPos;

        public Transform RevealCamPos => revealCamPos;

        private GameSoundManager soundManager;
        
        private bool isLocalPlayer;
        
        // Debug
        
        [ContextMenu("Roll Dice")]
        private void TestRoll()
        {
            List<int> result = new List<int>();
            result.Add(UnityEngine.Random.Range(1,6));
            result.Add(UnityEngine.Random.Range(1,6));
            result.Add(UnityEngine.Random.Range(1,6));
            result.Add(UnityEngine.Random.Range(1,6));
            result.Add(UnityEngine.Random.Range(1,6));
            
            Roll(result,()=>
            {
                Kilogger.Debug("PLAYER GRAPHIC :: TEST ROLL COMPLETE");
            });
        }

        public void Init(PlayerGraphicData player,GameSoundManager soundManager)
        {
            this.gameObject.SetActive(true);
            this.id = player.playerId;
            playerName = player.name;
            this.gameObject.name = player.name;
            this.cup.Init(player.color,player.cup);
            // startDiceCount must not exceed the number of serialized dice. Available and lost
            // together always hold every die.
            this.availableDice = this.dice.GetRange(0,player.startDiceCount);
            this.lostDice = this.dice.GetRange(player.startDiceCount,this.dice.Count-player.startDiceCount);
            this.soundManager = soundManager;
            this.isLocalPlayer = player.isLocalPlayer;

            // Every die is shown and styled first, then the lost ones are hidden again, so hidden
            // dice still carry the player's colour and dice type.
            foreach (var die in this.dice) 
            {
                die.Show();
                die.Init(player.color,player.dice);
            }

            foreach (var die in this.lostDice) 
            {
                die.Hide();
            }
        }

        public void Roll(List<int> diceValues,Action callback)
        {
            cup.ResetPosition(()=>
            {
                CloseCup(() =>
                {
                    // The dice stay hidden while the cup shakes and reappear only with their new
                    // values.
                    this.DisableDices();

                    soundManager.PlayShakeDices(cup.gameObject);
                    cup.Shake(()=>
                    {
                        soundManager.PlayDiceImpactWood(cup.gameObject);
                        this.SetDiceValues(diceValues);
                        this.EnableDices();
                        
                        callback();
                    });
                });
            });
        }

        public void DisableDices()
        {
            this.availableDice.ForEach(d=>d.Hide());
        }

        public void EnableDices()
        {
            this.availableDice.ForEach(d=>d.Show());
        }

        public void SetDiceValues(List<int> diceValues)
        {
            // diceValues must have at least as many entries as there are available dice; any extra
            // values are ignored.
            for (int i = 0; i < this.availableDice.Count; i++) 
            {
                this.availableDice[i].UnHighlight();
                this.availableDice[i].DieValue = diceValues[i];
            }
        }

        public DieGraphic LooseDie()
        {
            soundManager.PlayLoseDice(gameObject);
            
            // The first available die is removed and appended to the lost list; at least one die
            // must remain available.
            DieGraphic die = this.availableDice[0];
            this.availableDice.RemoveAt(0);
            this.lostDice.Add(die);

            return die;

        }
        
        public DieGraphic WinDie()
        {
            // The returned die goes to the end of the available list; at least one lost die must
            // exist.
            DieGraphic die = this.lostDice[0];
            this.lostDice.RemoveAt(0);
            this.availableDice.Add(die);

            return die;
        }
        
        private IEnumerator Wait(float duration,Action callback)
        {
            yield return new WaitForSeconds(duration);
            callback?.Invoke();
        }
        
        
        public void Reveal(int dieValue, bool pacosAreJokers)
        {
            this.Reveal(dieValue, pacosAreJokers, null);
        }
        
        public void Reveal(int dieValue, bool pacosAreJokers, Action callback)
        {
            // Colorizing happens before the cup opens, while highlighting waits until the reveal
            // animation finishes.
            ColorizeDices(dieValue,pacosAreJokers);
            RevealCup(() =>
            {
                 HighlightDices(dieValue,pacosAreJokers);
                callback?.Invoke();
            });
        }

        /// <summary>
        /// Unlike RevealCup(Action), this overload plays no cup-open sound.
        /// </summary>
        public void RevealCup()
        {
            availableDice.ForEach(d =>d.UnObfuscate());
            cup.Reveal();
        }
        
        public void RevealCup(Action callback)
        {
            availableDice.ForEach(d =>d.UnObfuscate());
            soundManager.PlayCupOpen(cup.gameObject);
            cup.Reveal(callback);
        }

        public bool IsObserving { get; private set; }
                
        public void ObserveCup()
        {
            ObserveCup(null);
        }

        public void ObserveCup(Action callback)
        {
            // IsObserving stays true until CloseCup clears it.
            IsObserving = true;
            availableDice.ForEach(d => d.UnObfuscate());
            
            soundManager.PlayCupOpen(cup.gameObject);
            cup.Observe(callback);
        }
        
        public void GlanceCup()
        {
            GlanceCup(null);
        }
        
        public void GlanceCup(Action callback)
        {
            soundManager.PlayCupOpen(cup.gameObject);
            cup.Glance(callback);
        }
        
        public void CloseCup()
        {
            CloseCup(null);
        }

        public void CloseCup(Action callback)
        {
            IsObserving = false;

            soundManager.PlayCupClose(cup.gameObject);
            cup.Close(callback);
            
            this.DelayInvoke(()=>
            {
                if (!isLocalPlayer)
                {
                    availableDice.ForEach(d => d.Obfuscate());
                }
            },1.0f);
        }

        public void ColorizeDices(int dieValue, bool pacosAreJokers)
        {
            foreach (var die in availableDice)
            {
                die.Colorize(dieValue,pacosAreJokers);
            }
        }

        public void HighlightDices(int dieValue,bool pacosAreJokers)
        {
            foreach (var die in availableDice)
            {
                die.Highlight(dieValue,pacosAreJokers);
            }
        }

        public void Unreveal()
        {
            foreach (var die in availableDice)
            {
                die.UnHighlight();
                
                this.DelayInvoke(()=>
                {
                    if(!isLocalPlayer) die.Obfuscate();
                },1.0f);
            }
        }
    }
}
