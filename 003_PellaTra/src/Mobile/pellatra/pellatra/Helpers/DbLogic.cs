/*
 * Removes stored audit response data that holds nothing worth keeping. All responses, items and
 * photos are read into memory and grouped per response. An item counts as valid when
 * CheckAuditResponseItemValidation accepts it or any photo points at it. Photos not tied to a
 * valid item and all invalid items are deleted, and a response only when none of its items is
 * valid.
 */
using Android.App;
using PellaTra.Db;
using PellaTra.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;




namespace PellaTra.Logic
{
    public static partial class DbLogic
    {
        /// <summary>
        /// Built once when the class is first used, from the application context, the assembly
        /// holding DbLogic and the package name; every query below goes through its Connection.
        /// </summary>
        private static readonly DatabaseHelper Helper = DatabaseHelper.GetInstance(Application.Context, System.Reflection.Assembly.GetAssembly(typeof(DbLogic)), Application.Context.PackageName);

       public static void CleanUpAuditResponses()
        {
            try
            {
                   // Whole tables are loaded once and joined in memory, so the work grows with
                   // total row counts rather than running one query per response.
                   List<AuditResponse> responses = Helper.Connection.Table<AuditResponse>().ToList();
                     List<AuditResponseItemPhoto> photos = Helper.Connection.Table<AuditResponseItemPhoto>().ToList();
                     
                     List<AuditResponseItem> ItemList=Helper.Connection.Table<AuditResponseItem>().ToList();

                    // Example: response R has item A that passes the check, item B that fails and
                    // has no photo, and photo P whose item id matches no item of R; B and P are
                    // deleted and R stays, since validItemCount is 1. If A also failed, R would be
                    // deleted too.
                    var deleteDataRecords = (from ResponseList in responses
                                          where ResponseList != null
                                          join photoslist in photos
                                               on ResponseList.AuditResponseUniqueId equals photoslist.AuditResponseUniqueId into Result
                                          join itemslist in (from s in ItemList
                                                             let photo = photos.FirstOrDefault(p => p.AuditResponseItemId == s.AuditResponseItemUniqueId)
                                                             select new { isValid = CheckAuditResponseItemValidation(s) || photo != null, data = s }).ToList()
                                               on ResponseList.AuditResponseUniqueId equals itemslist.data.AuditResponseUniqueId into ItemResult
                                          let responsePhotos = Result.Where(p => !ItemResult.Any(i => i.isValid && i.data.AuditResponseItemUniqueId == p.AuditResponseItemId))
                                          let responseItems = ItemResult.Where(i => false == i.isValid)
                                          let validItemCount = ItemResult.Count(i => i.isValid)
                                          select new { response = ResponseList, photos = responsePhotos, items = responseItems,
                                            canDeleteResponse = validItemCount == 0
                                          }).ToList();

                    


                    // Photos go first, then items, then the response, so children are removed
                    // before their parent; a response with no items has validItemCount 0 and is
                    // deleted.
                    foreach (var deletedata in deleteDataRecords)
                    {
                        if (deletedata.photos != null)
                        { 
                            foreach (var photo in deletedata.photos)
                            {
                                DeleteAuditResponseItemPhoto(photo);
                            }
                        }

                        if (deletedata.items != null)
                        {                            
                            foreach (var item in deletedata.items)
                            {                               
                                    DeleteAuditResponseItem(item.data);                               
                            }
                        }


                        if (deletedata.canDeleteResponse)
                            {
                                DeleteAuditResponse(deletedata.response);
                            }

                   
                    }
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining deletions; it is logged with the current
                // employee and not rethrown.
                SharedLogic.LogException(AlleriaApplication.Employee, "DbLogic.CleanUpAuditResponses", ex);
            }
        }
    }
}
