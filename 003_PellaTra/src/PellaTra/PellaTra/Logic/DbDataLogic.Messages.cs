/*
 * Merges a MessageData into the local Message table by RemoteId, inserting a blank row when none
 * matches, then always overwriting its text, titles, type name and creation time and stamping
 * LastUpdate in UTC.
 */
using System;
using System.Linq;
using PellaTra.Db;
using Shared.Api;

namespace PellaTra.Logic
{
	public static partial class DbLogic
	{
		public static Message InsertMessage(MessageData myItem)
		{
			var message = Helper.Connection.Table<Message>().FirstOrDefault(p => p.RemoteId == myItem.id);

			if (message == null)
			{
				message = new Message();

				Helper.Connection.Insert(message);
			}

			message.RemoteId = myItem.id;
			message.MessageText = myItem.messageText;
			message.CreatedAt = myItem.createdAt;
			message.Subtitle = myItem.subtitle;
			message.Title = myItem.title;
			message.MessageTypeName = myItem.messagetypename;

			message.LastUpdate = DateTime.UtcNow;

			Helper.Connection.Update(message);

			return message;
		}
        

	}
}
