using System;
using System.Collections.Generic;
using System.Windows;

using System.Windows.Threading;

using Helpers;

namespace VisioTask
{
    public class MailClassificationThread
    {
        private MailManager mailManager;

        public MailClassificationThread(MailManager _mailManager)
        {
            this.mailManager = _mailManager;
        }

        /// <summary>
        /// Queues classification on the main window's dispatcher at Send, the highest priority, and
        /// returns without waiting. MailDataClassified runs later on the UI thread.
        /// </summary>
        public static void ClassifyMailData(MailManager mailManager, MailData mailData)
        {

            try
            {
                MainWindow.mainWnd.Dispatcher.BeginInvoke(DispatcherPriority.Send, new SimpleDelegate(() =>
                {
                    mailManager.MailDataClassified(mailData);
                }));


            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ClassifyMailData");

            }
        }


        /// <summary>
        /// Each mail waiting at the start is queued once; MailDataClassified takes it out of
        /// notSortedMailList later, on the UI thread. The end notification follows the queuing.
        /// </summary>
        public void ClassifyNotSortedMail()
        {
            try
            {
                foreach (MailData mailData in new List<MailData>(mailManager.notSortedMailList))
                {
                    ClassifyMailData(mailManager, mailData);
                }

                Notify2EndClassifyMail();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ClassifyNotSortedMail");

            }
        }

        private void Notify2EndClassifyMail()
        {
            try
            {
                Publisher.publisher.EndClassifyMail();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "Notify2EndClassifyMail");

            }
        }


        /// <summary>
        /// This function searches the question's group  
        /// - in mailGroupList ( added to db mailGroup)
        /// - in mailDataList (recently openet MessageView lists) 
        /// Otherwise the mail stays ungrouped.
        /// </summary>
        /// <param name="addedGroup">added for save on Create Sub Group</param>
        public static void ClassifyMailDataGroup(MailData mailData,
            IList<MailGroupData> mailGroupList,
            IList<MailData> mailDataList,
            List<MailData> neededToSave,
            out MailGroupData addedGroup
 
            )
        {
            addedGroup = null;

            try
            {
                int i = 0;
                // Every comparison below is against this unified form. Group subjects and parsed
                // subjects are unified the same way before they are compared.
                String unifiedSubject = MailSubjectParser.UnifyString(mailData.subject);


                //1. loop mailGroupList - Search for Group
                try
                {
                    // First pass: an existing group with the same subject wins. The mail is queued
                    // for saving, and no new group is reported.
                    for (i = 0; i < mailGroupList.Count; ++i)
                    {
                        MailGroupData group = mailGroupList[i];

                        if (MailSubjectParser.UnifyString(group.subject) == unifiedSubject)
                        {
                            mailData.groupGuid = group.mailGroupGuid;
                            neededToSave.Add(mailData); 
                            addedGroup = null;
                            return;
                        }
                    }
                }
                catch
                {
                    // Each pass has its own handler, so an exception here is logged and the search
                    // moves on to the next pass.
                    Log.WriteError("exception ClassifyMailDataGroup 1", true);
                }
                    
                //2
                //if not yet, check mailDataList for creating new Group            
                try
                {
                    // Second pass, reached only when no group matched. The first earlier mail
                    // whose parsed subject matches starts a new group. Both mails go into it and
                    // are queued for saving, the earlier mail first.
                    for (i = 0; i < mailDataList.Count; ++i)
                    {
                        MailData checkedMailData = mailDataList[i];

                        // A null entry is logged and skipped rather than ending the search.
                        if (checkedMailData == null)
                        {
                            Log.WriteError("ClassifyMailDataGroup 2 error : if (checkedMailData == null )", true);
                            continue;
                        }  


                        String sourceSubject = MailSubjectParser.Parse(checkedMailData.subject);

                        if (MailSubjectParser.UnifyString(sourceSubject) == unifiedSubject)
                        {
                            //create new group and save because this mail
                            MailGroupData group = new MailGroupData()
                            {
                                subject = MailSubjectParser.CapitalizeFirst(sourceSubject),
                                areaGuid = mailData.areaGuid
                            };


                            // The new group goes back to the caller through addedGroup. Nothing
                            // here adds it to mailGroupList.
                            addedGroup = group;
                          


                            // Both mails read the guid from the new group, so they share a group
                            // only if MailGroupData assigns mailGroupGuid when it is constructed.
                            mailData.groupGuid = group.mailGroupGuid;


                            checkedMailData.groupGuid = group.mailGroupGuid; //assign in local list
                            neededToSave.Add(checkedMailData); //assign in db

                            neededToSave.Add(mailData);

                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteError("ClassifyMailDataGroup 2 exception :: " + ex.ToString(), true);
                }


                //3.  If not found in mailData and mailgroupList, ***ADD TO UNGROUPPED
                try
                {
                    // No match in either pass, so the mail is saved without a group and its
                    // groupGuid is left unchanged.
                    addedGroup = null;                       
                    neededToSave.Add(mailData);
                
                }
                catch
                {
                    Log.WriteError("exception ClassifyMailDataGroup 3", true);
                }      
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, "ClassifyMailDataGroup");
            }

        }


    }
}
