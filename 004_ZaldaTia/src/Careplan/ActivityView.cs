/*
 * Builds a vertical stack of small text labels that describe one care plan activity. The labels
 * are, in order, the questionnaire titles, the observation identifiers, and, when the schedule
 * repeats, a days line and a times line. One StringBuilder is reused for every label and is
 * cleared before each new text. A section whose data is null or empty adds no label, so the view
 * holds between zero and four children.
 */
using System.Text;
using PeldeVan.Fhir.Data;
using VelriRen;
using Xamarin.Forms;

namespace ZaldaTia.Careplan {
	public class ActivityView : StackLayout {

		public ActivityView(CarePlanActivity act) {
			StringBuilder sb = new StringBuilder();
			CarePlanActivityDef actDef = act.detail;

			//display any appplicable data or notes items
			if(actDef != null && actDef.questionnaires != null && actDef.questionnaires.Count > 0) {
				sb.Append(HealthStrings.careplan_activity_questionnaires);
				sb.Append(":");

				foreach(CarePlanQuest q in actDef.questionnaires) {
					// Each title gets a leading space, so titles A and B give "<heading>: A B".
					sb.Append(' ').Append(q.title);
				}

				Label questsLabel = new Label {
					Style = (Style)Application.Current.Resources["SmallTextStyle"],
					Text = sb.ToString()
				};

				this.Children.Add(questsLabel);
			}
			if(act.observations != null && act.observations.Count > 0) {
				// Clearing is required because the builder may still hold the questionnaire text.
				sb.Clear();
				sb.Append(HealthStrings.careplan_activity_observations);
				sb.Append(":");

				foreach(FhirObservation obs in act.observations) {
					// Observations without identifiers are skipped and only the first identifier's
					// value is shown, so the label can end at the bare colon.
					if(obs.identifier != null && obs.identifier.Count > 0) {
						sb.Append(' ').Append(obs.identifier[0].value);
					}
				}

				Label obsLabel = new Label {
					Style = (Style)Application.Current.Resources["SmallTextStyle"],
					Text = sb.ToString()
				};

				this.Children.Add(obsLabel);
			}

			if(actDef != null) {
				// Both schedule labels are added only when a repeat rule exists, and the times
				// label uses SmallLabelStyle rather than SmallTextStyle.
				if(actDef?.scheduledTiming?.repeat != null) {
					sb.Clear();
					sb.Append(actDef.scheduledTiming.repeat.GetDaysOfWeekString());

					Label daysLabel = new Label {
						Style = (Style)Application.Current.Resources["SmallTextStyle"],
						Text = sb.ToString()
					};

					this.Children.Add(daysLabel);

					sb.Clear();
					sb.Append(HealthStrings.careplan_activity_timing).Append(": ");
					sb.Append(actDef.scheduledTiming.repeat.GetTimesOfDayString());

					Label timingLabel = new Label {
						Style = (Style)Application.Current.Resources["SmallLabelStyle"],
						Text = sb.ToString()
					};

					this.Children.Add(timingLabel);
				}
			}


		}
	}
}
