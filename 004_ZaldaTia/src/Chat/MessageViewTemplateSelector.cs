/*
 * Chooses a cell template for each chat list item. Status items, marked by a subject equal to
 * STATUS_ITEM, are matched against ChatListVM's error, auth and transaction items, and any other
 * status item falls back to the generic status cell. Ordinary messages are sorted by their status
 * value into another sender's, on-behalf or own message cells. Each selector instance creates its
 * templates once and reuses them.
 */
using PeldeVan.Fhir.Data;
using Xamarin.Forms;

namespace ZaldaTia.Chat {
	public class MessageViewTemplateSelector : DataTemplateSelector {
		private DataTemplate theirMessage = new DataTemplate(typeof(MessageViewCell));
		private DataTemplate behalfMessage = new DataTemplate(typeof(BehalfMessageViewCell));
		private DataTemplate myMessage = new DataTemplate(typeof(MyMessageViewCell));
		private DataTemplate customItem = new DataTemplate(typeof(StatusViewCell));
		private DataTemplate transItem = new DataTemplate(typeof(TransViewCell));
		private DataTemplate errorItem = new DataTemplate(typeof(ErrorViewCell));
		private DataTemplate authItem = new DataTemplate(typeof(AuthViewCell));

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container) {
			// The cast throws if the list binds anything other than FhirCommunication items.
			FhirCommunication com = (FhirCommunication)item;
			if(com.subject == ChatListVM.STATUS_ITEM)
			{
				if(com == ChatListVM.ERROR_COM){
					return errorItem;
				}
				if(com == ChatListVM.AUTH_COM){
					return authItem;
				}
				if(com == ChatListVM.TRANS_COM) {
					return transItem;
				}
				return customItem;
			} 
			if(com.status == ChatListVM.SENDER_OTHER) {
				return theirMessage;
			}
			if(com.status == ChatListVM.SENDER_BEHALF) {
				return behalfMessage;
			}
			// Any status other than the two sender values, including an unknown one, shows as the
			// user's own message.
			return myMessage;
		}
	}
}
