using Belvinix.Common.PlaceSelection.Contracts.Api;
using Belvinix.Common.PlaceSelection.Contracts.Api.Common.Requests;
using Belvinix.Common.PlaceSelection.Contracts.Api.Common.Responses;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Belvinix.Common.PlaceSelection.Contracts.Clients
{
	/// <summary>
	/// Defines the <see cref="Soap1ApiClient" />
	/// </summary>
	public class Soap1ApiClient : ClientBase<ISoap1Api>, ISoap1Api
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Soap1ApiClient"/> class.
		/// </summary>
		public Soap1ApiClient()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="Soap1ApiClient"/> class.
		/// </summary>
		/// <param name="endpointConfigurationName">The endpointConfigurationName<see cref="string"/></param>
		public Soap1ApiClient(string endpointConfigurationName) : base(endpointConfigurationName)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Soap1ApiClient"/> class.
		/// </summary>
		/// <param name="endpointConfigurationName">The endpointConfigurationName<see cref="string"/></param>
		/// <param name="remoteAddress">The remoteAddress<see cref="string"/></param>
		public Soap1ApiClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Soap1ApiClient"/> class.
		/// </summary>
		/// <param name="endpointConfigurationName">The endpointConfigurationName<see cref="string"/></param>
		/// <param name="remoteAddress">The remoteAddress<see cref="EndpointAddress"/></param>
		public Soap1ApiClient(string endpointConfigurationName, EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Soap1ApiClient"/> class.
		/// </summary>
		/// <param name="binding">The binding<see cref="Binding"/></param>
		/// <param name="remoteAddress">The remoteAddress<see cref="EndpointAddress"/></param>
		public Soap1ApiClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
		{
		}

		/// <summary>
		/// The GetActivityPlaceSchemes
		/// </summary>
		/// <param name="request">The request<see cref="GetActivityPlaceSchemesRequest"/></param>
		/// <returns>The <see cref="GetActivityPlaceSchemesResponse"/></returns>
		public GetActivityPlaceSchemesResponse GetActivityPlaceSchemes(GetActivityPlaceSchemesRequest request)
		{
			// Each call goes to the remote service through the WCF channel. Communication errors
			// and faults come back as exceptions, not as the Errors field.
			return Channel.GetActivityPlaceSchemes(request);
		}

		/// <summary>
		/// The GetActivityPlaceSchemesProjection
		/// </summary>
		/// <param name="request">The request<see cref="GetActivityPlaceSchemesProjectionRequest"/></param>
		/// <returns>The <see cref="GetActivityPlaceSchemesResponse"/></returns>
		public GetActivityPlaceSchemesResponse GetActivityPlaceSchemesProjection(GetActivityPlaceSchemesProjectionRequest request)
		{
			return Channel.GetActivityPlaceSchemesProjection(request);
		}

		/// <summary>
		/// The GetPlaceScheme
		/// </summary>
		/// <param name="request">The request<see cref="GetPlaceSchemeRequest"/></param>
		/// <returns>The <see cref="GetPlaceSchemeResponse"/></returns>
		public GetPlaceSchemeResponse GetPlaceScheme(GetPlaceSchemeRequest request)
		{
			return Channel.GetPlaceScheme(request);
		}

		/// <summary>
		/// The SelectPlace
		/// </summary>
		/// <param name="request">The request<see cref="SelectPlaceRequest"/></param>
		/// <returns>The <see cref="SelectPlaceResponse"/></returns>
		public SelectPlaceResponse SelectPlace(SelectPlaceRequest request)
		{
			// Selected tells the service whether to select or release the place.
			return Channel.SelectPlace(request);
		}

		/// <summary>
		/// The ReservePlaces
		/// </summary>
		/// <param name="request">The request<see cref="ReservePlacesRequest"/></param>
		/// <returns>The <see cref="ReservePlacesResponse"/></returns>
		public ReservePlacesResponse ReservePlaces(ReservePlacesRequest request)
		{
			// The reservation is built from the place list in the request. The result is in
			// PlaceReserve, and the Errors field must be checked as well.
			return Channel.ReservePlaces(request);
		}

		/// <summary>
		/// The GetInitializationData
		/// </summary>
		/// <param name="request">The request<see cref="InitializationDataRequest"/></param>
		/// <returns>The <see cref="InitializationDataResponse"/></returns>
		public InitializationDataResponse GetInitializationData(InitializationDataRequest request)
		{
			return Channel.GetInitializationData(request);
		}

		/// <summary>
		/// The NotifyReservation
		/// </summary>
		/// <param name="request">The request<see cref="ReservePlacesRequest"/></param>
		/// <returns>The <see cref="ServiceResponse"/></returns>
		public ServiceResponse NotifyReservation(ReservePlacesRequest request)
		{
			// Takes the same request type as ReservePlaces.
			return Channel.NotifyReservation(request);
		}

		/// <summary>
		/// The Ping
		/// </summary>
		public void Ping()
		{
			// One-way check that the service answers. It returns no data and throws if the channel
			// fails.
			Channel.Ping();
		}
	}
}
