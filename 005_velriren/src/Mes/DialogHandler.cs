/*
 * Shows user messages as modal dialogs one at a time, in priority order. DialogHandler forwards
 * added and revoked messages to a DialogQueue. The queue turns each message into a dialog
 * definition and either shows it at once or keeps it in a linked list sorted by priority. The
 * result of each dialog goes back to MessageService with the handler ID, and then the next queued
 * dialog is shown while a GUI is available.
 */
using System;
using System.Collections.Generic;
using System.Text;

using VelriRen.Data;
using VelriRen.Data.Model;
using VelriRen.App;
using VelriRen.Log;

namespace VelriRen.Mes
{
    public class DialogQueue
    {
        /// <summary>
        /// A dialog definition that also carries the owning handler, the priority and a link to the
        /// next queued entry.
        /// </summary>
        private class QueuedMes : DialogDef
        {
            internal int Handler;
            internal int Priority;
            internal QueuedMes Next;

            internal QueuedMes(int h, UserMessage m)
            {
                Id = m.ID;
                Title = m.Event;
                Message = m.Content;
                if (m.Data != null)
                {
                    IDataHandle handle = new BasicHandle(m.Data);
                    // Reply options come from the response child of the message data. Each node
                    // gives a label and a numeric id.
                    handle = handle.GetChildHandle("response");
                    if (handle != null && handle.TotalNodes > 0)
                    {
                        List<String> labels = new List<String>();
                        List<int> ids = new List<int>();
                        while (handle.HasNode)
                        {
                            String label = handle.GetString("label");
                            // Nodes without a label are skipped, so the labels and ids stay paired
                            // by index.
                            if (label != null)
                            {
                                labels.Add(label);
                                ids.Add(handle.GetInt("id"));
                            }
                            handle.NextNode();
                        }
                        
                        if (labels.Count > 0)
                        {
                            AltLabels = labels.ToArray();
                            AltValues = ids.ToArray();
                        }
                    }
                }

                // With no usable responses, the dialog gets a single OK button whose result value
                // is -1.
                if (AltLabels == null)
                {
                    AltLabels = new String[] { LibStrings.common_button_ok };
                    AltValues = new int[] { -1 };
                }

                Handler = h;
                Priority = m.Priority;
                Next = null;
            }
        }


        private MessageService service;
        private IViewManager gui;
        /// <summary>
        /// The dialog being shown or awaiting its result. It is null when nothing is displayed.
        /// </summary>
        private QueuedMes current;
        /// <summary>
        /// First entry of the waiting list, ordered from highest to lowest priority.
        /// </summary>
        private QueuedMes head;

        public DialogQueue(MessageService ms, IViewManager vm)
        {
            service = ms;
            gui = vm;
        }

        public void Add(int handler, UserMessage mes)
        {
            QueuedMes qmes = new QueuedMes(handler, mes);

            // Shows the message at once only when a GUI exists and no dialog is active; otherwise
            // it is queued.
            if (gui.HasGUI && current == null)
            {
                current = qmes;
                ShowDialogs();
            }
            else if (head == null)
                head = qmes;
            else if (qmes.Priority > head.Priority)
            {
                qmes.Next = head;
                head = qmes;
            }
            else
            {
                QueuedMes p = head;
                // Walks past every entry whose priority is at least the new one, so equal
                // priorities stay first-in first-out. For example, adding priority 3 to the list
                // 5, 3, 3 places it after the second 3.
                while (p.Next != null && qmes.Priority <= p.Next.Priority)
                    p = p.Next;
                qmes.Next = p.Next;
                p.Next = qmes;
            }
        }

        /// <summary>
        /// Removes only a message that is still waiting. A dialog already in current stays on
        /// screen.
        /// </summary>
        public void Revoke(int mesId)
        {
            if (head != null)
            {
                if (head.Id == mesId)
                    head = head.Next;
                else
                {
                    for (QueuedMes p = head; p.Next != null; p = p.Next)
                    {
                        if (p.Next.Id == mesId)
                        {
                            p.Next = p.Next.Next;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the display loop when a GUI becomes available and something is queued.
        /// </summary>
        public void OnGuiShown()
        {
            if (head != null && current == null)
            {
                current = head;
                head = current.Next;
                ShowDialogs();
            }
        }

        /// <summary>
        /// The loop checks HasGUI before each dialog, so showing stops when the GUI goes away.
        /// </summary>
        private async void ShowDialogs()
        {
            while (current != null && gui.HasGUI)
            {
                int result = await gui.ShowDialog(current);
                // Reports the chosen button value, or -1 for the default OK, with the handler ID
                // so the acknowledgement reaches the handler that added the message.
                service.MessageAcked(current.Handler, current.Id, result);
                current = null;
                if (head != null)
                {
                    current = head;
                    head = current.Next;
                }
            }
        }
    }


    public class DialogHandler : MessageHandler
    {
        internal DialogQueue queue;

        protected override void OnAdded(UserMessage mes)
        {
            // Passes this handler's ID so that dialog results can be routed back to it.
            queue.Add(ID, mes);
        }

        protected override void OnRevoked(int mesId)
        {
            queue.Revoke(mesId);
        }
    } 
}
