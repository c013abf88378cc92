/*
 * Describes what an observation view exposes: the FhirObservation, an image and a description,
 * flags for submitting and for editing the time or note, an activity flag, and submit and cancel
 * actions.
 */
using PeldeVan.Fhir.Data;

namespace ZaldaTia.Measure
{
    public interface IObservationView
    {
        FhirObservation Observation { get; }

        string Image { get; }
        string Description { get; }

        bool CanSubmit { get; }
        bool CanEditTime { get; }
        bool CanEditNote { get; }

        bool IsActive { get; }

        void OnSubmit();
        void OnCancel();

    }
}
