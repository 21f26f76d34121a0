/*
 * Runs a polling HTTP message session as a game component, sending one queued NetMessage at a time
 * on a BackgroundWorker and collecting the replies for the game to read. Game code calls
 * NewMessage and SendMessage, which push onto the front of outputQueue. Update pops the oldest
 * message from the back, and when nothing is pending and the session is Authenticated it sends a
 * poll every pollTimeoutMs. The worker posts the message, parses the reply into inputQueue, and
 * either requeues or disconnects on failure, while GetMessage drains inputQueue in arrival order.
 * queueLock guards the queue changes shared by the game thread and the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using System.ComponentModel;
using System.Net;
using System.IO;

namespace BelveVik
{
    public class Session : GameComponent
    {
        public int id;
        public string server;
        public int port;
        public List<NetMessage> outputQueue;
        public List<NetMessage> inputQueue;
        public SessionState state;

        /// <summary>
        /// Interval between polls in milliseconds; it starts at 500 and is halved toward 125
        /// whenever a reply carries data.
        /// </summary>
        private int pollTimeoutMs;
        /// <summary>
        /// Milliseconds since the last poll check, advanced in Update.
        /// </summary>
        private float time;
        /// <summary>
        /// Frame milliseconds that pass while a request waits for its reply; GetResponse zeroes it
        /// and Update on the game thread advances it.
        /// </summary>
        private float rtt;
        public float avgRTT;
        public int sentMessages;
        public float cumulativeRTT;

        private BackgroundWorker sendWorker;
        private readonly object queueLock = new object();

        /// <summary>
        /// Highest in-order positive SN accepted from the server; every poll sends it back.
        /// </summary>
        public int lastReceivedSN;
        /// <summary>
        /// Counts consecutive failed or empty replies; any non-empty reply sets it to 0, and
        /// reaching 3 disconnects the session.
        /// </summary>
        public int errorCount;
        public int nextSentSN;

        public Session(Game game)
            : base(game)
        {
                
            sendWorker = new BackgroundWorker();
            sendWorker.DoWork += new DoWorkEventHandler(
                    sendWorker_DoWork);
            sendWorker.WorkerSupportsCancellation = true;
                        
            pollTimeoutMs = 500;
            
            this.outputQueue = new List<NetMessage>();
            this.inputQueue = new List<NetMessage>();
            
            // Must come last, because Reset clears both queues and checks the worker, and these
            // have to exist first.
            Reset();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            float elapsedTimeMs = gameTime.ElapsedGameTime.Milliseconds;

            time += elapsedTimeMs;
            rtt += elapsedTimeMs;

            // If the session is closing and we don't have pending messages, destroy it
            if (state == SessionState.Closing &&
                outputQueue.Count == 0 &&
                !sendWorker.IsBusy)
            {
                Reset();
                return;
            }

            // Send pending messages, if any
            if (outputQueue.Count > 0 && !sendWorker.IsBusy)
            {
                // Data at the end of the list is older
                NetMessage msg = outputQueue.Last<NetMessage>();
                // Only one request is ever in flight, and returning here skips the poll check for
                // this frame, so polls wait until the queue is empty.
                outputQueue.Remove(msg);
                sendWorker.RunWorkerAsync(msg);
                return;
            }

            // Polling, if needed
            if (time > pollTimeoutMs)
            {
                // The timer restarts even when no poll is sent, so the next attempt waits another
                // full interval.
                time = 0;
                if (this.state == SessionState.Authenticated && !sendWorker.IsBusy)
                {
                    // A poll carries SN -1 and so uses no number from nextSentSN; it reports
                    // lastReceivedSN to the server.
                    NetMessage pollMessage = Protocol.WritePoll(this.lastReceivedSN, new NetMessage(this.id, -1));
                    sendWorker.RunWorkerAsync(pollMessage);
                }
            }

            
        }

        public NetMessage GetMessage()
        {
            
            // Takes the oldest reply, because the worker appends at the end; returns null when
            // nothing is waiting.
            lock (queueLock)
            if (inputQueue.Count > 0)
            {
                NetMessage msg = inputQueue.First<NetMessage>();
                inputQueue.Remove(msg);
                return msg;
            }

            return null;
            
        }

        public void SendMessage(NetMessage msg)
        {
            // Messages sent while Disconnected or Closing are dropped without notice, which is
            // what lets a closing session drain and then reset.
            if (this.state != SessionState.Disconnected && this.state != SessionState.Closing)
            {
                EnqueueMessage(msg);
            }
            
        }

        public NetMessage NewMessage()
        {
            // Post-increment: right after Reset the first message gets SN 0, the next gets 1, and
            // so on; each message keeps the id that was current when it was created.
            return new NetMessage(id, nextSentSN++);
        }

        private void EnqueueMessage(NetMessage msg)
        {
            // Stacks are pretty slow. Use the last = first approach
            lock (queueLock)
            outputQueue.Insert(0, msg);
        }

        /// <summary>
        /// Runs on the worker thread for one request: it posts the request, routes the reply by its
        /// type, counts failures and requeues the request when it fails.
        /// </summary>
        private void sendWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool recoveredConnectivity = false;
            NetMessage request = (NetMessage)e.Argument;
            NetMessage response = null;
            try
            {
                WebRequest webRequest = WriteRequest(request);
                byte[] responseStream = GetResponse(webRequest);

                if (responseStream.Length > 0)
                {
                    errorCount = 0;
                    
                    // Reply layout: a 4-byte session id, a 4-byte SN, then the message body, whose
                    // first 4 bytes are its type.
                    int sessionId = BitConverter.ToInt32(responseStream, 0);
                    int sn = BitConverter.ToInt32(responseStream, 4);
                    byte[] responseMessage = responseStream.Skip(8).ToArray<byte>();
                    // The reply is stored under this session's id, and its stream starts at
                    // position 0 so the game can read it directly.
                    response = new NetMessage(id, sn, responseMessage);
                    MessageType type = (MessageType)response.Type;
                    
                    lock (queueLock)
                    switch (type)
                    {
                        case MessageType.Ack:
                            if (recoveredConnectivity)
                            {
                                pollTimeoutMs = Math.Min(pollTimeoutMs * 2, 500);
                            }
                            break;
                        case MessageType.OutOfOrder:
                            // Appending at the end makes the rejected request the next one that
                            // Update sends.
                            outputQueue.Add(request);
                            break;
                        // ServerError and Abort both stop the session, discard pending sends and
                        // leave a single error message as the only input.
                        case MessageType.ServerError:
                            state = SessionState.Disconnected;
                            outputQueue.Clear();
                            NetMessage serverErrorMsg = Protocol.WriteErrorMessage("Server error.", new NetMessage(id, -1));
                            // Rewinds the error message just written so the game reads it from its
                            // start.
                            serverErrorMsg.ResetPosition();
                            inputQueue.Clear();
                            inputQueue.Add(serverErrorMsg);
                            break;
                        case MessageType.Abort:
                            state = SessionState.Disconnected;
                            outputQueue.Clear();
                            NetMessage abortMsg = Protocol.WriteErrorMessage("Connection aborted by the server.", new NetMessage(id, -1));
                            abortMsg.ResetPosition();
                            inputQueue.Clear();
                            inputQueue.Add(abortMsg);
                            break;
                        default:
                            // Example: 500 becomes 250, then 125, and then stays at 125.
                            pollTimeoutMs = Math.Max(pollTimeoutMs / 2, 125);
                            // A reply with an SN of zero or below skips the order check and is
                            // always delivered.
                            if (sn > 0)
                            {
                                // Messages should arrive in order. If we have a SN with more that +1 of difference to
                                // the last received one, discard it
                                if (sn == lastReceivedSN + 1)
                                {
                                    inputQueue.Add(response);
                                    lastReceivedSN = sn;
                                }
                            }
                            else
                            {
                                inputQueue.Add(response);
                            }
                            break;
                    }
                    
                }
                else
                {
                    // An empty reply counts as an error, and the same request is retried next
                    // unless the session is closing.
                    errorCount++;
                    lock (queueLock)
                    if (state != SessionState.Closing)
                    {
                        outputQueue.Add(request);
                    }
                }
            }
            catch (Exception)
            {
                // Network and parse failures, including a missing Content-Length header, are
                // handled in the same way as an empty reply.
                errorCount++;

                lock (queueLock)
                if (state != SessionState.Closing)
                {
                    outputQueue.Add(request);
                }
                
                
            }

            // Checked after every request, so the third consecutive failure ends the session with
            // one error message in inputQueue.
            lock (queueLock)
            if (errorCount >= 3)
            {
                this.state = SessionState.Disconnected;
                outputQueue.Clear();
                NetMessage errorMsg = Protocol.WriteErrorMessage("Connection aborted. Too many errors.", new NetMessage(id, -1));
                errorMsg.ResetPosition();
                inputQueue.Clear();
                inputQueue.Add(errorMsg);
            }
        }

        private WebRequest WriteRequest(NetMessage msg)
        {
            WebRequest request = WebRequest.Create("http://" + server + ":" + port + "/Server.aspx");
            request.Method = "POST";
            request.ContentType = "application/octet-stream";
            // The 8 extra bytes are the session id and the SN, which are written ahead of the
            // payload.
            request.ContentLength = msg.Length + 8;

            // ReadBytes reads from the current position, which is at the end after writing, so the
            // payload has to be rewound first.
            msg.ResetPosition();

            Stream dataStream = request.GetRequestStream();

            dataStream.Write(BitConverter.GetBytes(msg.SessionId), 0, 4);
            dataStream.Write(BitConverter.GetBytes(msg.SN), 0, 4);
            dataStream.Write(msg.ReadBytes((int)msg.Length), 0, (int)msg.Length);
            
            dataStream.Close();

            return request;
        }

        private byte[] GetResponse(WebRequest request)
        {
            // rtt is zeroed before the blocking call and grows with Update's frame times during
            // the call, so it measures the wait in game milliseconds.
            rtt = 0;
            WebResponse response = request.GetResponse();
            
            cumulativeRTT += rtt;
            sentMessages++;
            // Running mean over every reply since the last Reset; example: waits of 100 and 300
            // give 200.
            avgRTT = cumulativeRTT / sentMessages;
            Stream responseStream = response.GetResponseStream();
            // Sizes the buffer from the header; BinaryReader.ReadBytes returns fewer bytes if the
            // stream ends early.
            byte[] responseArray = new byte[int.Parse(response.Headers["Content-Length"])];
            int count = 0;
            BinaryReader responseStreamReader = new BinaryReader(responseStream);
            responseArray = responseStreamReader.ReadBytes(responseArray.Length);
            
            responseStream.Close();
            response.Close();

            
            return responseArray;
        }

        /// <summary>
        /// Only requests cancellation of a worker that is still running.
        /// </summary>
        ~Session()
        {
            if (sendWorker.IsBusy)
            {
                sendWorker.CancelAsync();
            }
        }

        public void Close()
        {
            // SendMessage rejects new messages from now on, and Update resets the session once
            // outputQueue is empty and no request is running.
            this.state = SessionState.Closing;
        }

        public void Reset()
        {
            this.id = -1;
            // The chained assignment zeroes the counters; pollTimeoutMs, time, rtt and avgRTT keep
            // their values.
            this.cumulativeRTT = sentMessages = this.nextSentSN = this.lastReceivedSN = this.errorCount = 0;
            this.outputQueue.Clear();
            this.inputQueue.Clear();

            if (sendWorker.IsBusy)
            {
                sendWorker.CancelAsync();
            }
            this.state = SessionState.Disconnected;
        }

    }
}
