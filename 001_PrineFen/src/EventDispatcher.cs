/*
 * Times the events of one battle action. A Sequence wraps each EventData of a SequenceData in a
 * SequenceEvent and keeps a millisecond clock that Start resets. Each Update call advances that
 * clock and moves events whose time and turn have been reached into firedEvents, once each.
 * IsPlaying stays true while any event of the current or an earlier turn is not yet marked
 * processed.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// Wraps one timed event with its progress flags; the second constructor builds an
    /// AfflictStatus event that carries a damage and its target instead of loaded data.
    /// </summary>
    public class SequenceEvent
    {
        public EventData data;

        public bool fired;
        public bool processed;
        public bool ended;
        
        public Damage damage;
        public Character character;

        public SequenceEvent(EventData data)
        {
            this.data = data;
            this.fired = false;
            this.processed = false;
        }
        public SequenceEvent(Damage damage, Character character)
        {
            this.damage = damage;
            this.character = character;
            this.data = new EventData();
            this.data.type = EventType.AfflictStatus;
            this.fired = false;
            this.processed = false;
        }
    }

    public class Sequence
    {
        public List<SequenceEvent> events;

        public List<SequenceEvent> firedEvents;
        /// <summary>
        /// Milliseconds since Start; it is negative while a start delay is still running.
        /// </summary>
        float time;
        int turn;

        public Character actionPerformer;
        public bool lastAttackHit;

        public Sequence(Character actionPerformer, SequenceData data)
        {
            this.events = new List<SequenceEvent>();
            this.firedEvents = new List<SequenceEvent>();
            foreach (EventData eventData in data.events)
            {
                this.events.Add(new SequenceEvent(eventData));
            }
            this.actionPerformer = actionPerformer;
        }

        public void Start()
        {
            this.time = 0f;
        }
        /// <summary>
        /// A negative start lets the clock reach zero only after delay milliseconds, so an event at
        /// time 0 fires once the delay has passed.
        /// </summary>
        public void Start(float delay)
        {
            this.time = -delay;
        }

        public bool IsPlaying
        {
            get
            {
                bool isPlaying = false;
                foreach (SequenceEvent sequenceEvent in this.events)
                {
                    if (!sequenceEvent.processed)
                        if (sequenceEvent.data.turn <= this.turn)
                            isPlaying = true;
                }
                return isPlaying;
            }
        }

        /// <summary>
        /// The new event's time is measured from the clock's current value and cut to an int, e.g.
        /// clock 1500.7 with delay 200 gives 1700. The event's own data object gets this time.
        /// </summary>
        public void AddEvent(SequenceEvent sequenceEvent, float delay)
        {
            this.events.Add(sequenceEvent);
            sequenceEvent.data.time = (int)(this.time + delay);
        }

        public void Update(GameTime gameTime, int turn)
        {
            
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            
            this.time += elapsedTime;
            this.turn = turn;
            // The test is a strict less-than, so an event at time 0 still needs one Update with
            // elapsed time past Start(). Events go into firedEvents in list order, and the fired
            // flag keeps any event from being added twice.
            foreach (SequenceEvent sequenceEvent in events)
            {
                if (!sequenceEvent.fired)
                {
                    if (sequenceEvent.data.time<this.time && sequenceEvent.data.turn <= turn)
                    {
                        sequenceEvent.fired = true;
                        this.firedEvents.Add(sequenceEvent);
                    }
                }
            }
            
        }
    }
}
