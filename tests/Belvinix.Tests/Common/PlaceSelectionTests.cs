/*
 * Covers the place scheme model of the place selection service. The tests check deep and shallow
 * cloning, and a scheme with no objects of its own borrowing those of its next layer. They also
 * check DeepCopy's guard against types that cannot be serialized, and data contract round trips of
 * status changes. Finally, a stub service sends a scheme with its places over a basic HTTP WCF
 * endpoint to the generated client. NewScheme gives every test, and the stub service's reply, the
 * same one-place scheme.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using Belvinix.Common.PlaceSelection;
using Belvinix.Common.PlaceSelection.Contracts.Api;
using Belvinix.Common.PlaceSelection.Contracts.Api.Callback.Objects;
using Belvinix.Common.PlaceSelection.Contracts.Api.Common.Requests;
using Belvinix.Common.PlaceSelection.Contracts.Api.Common.Responses;
using Belvinix.Common.PlaceSelection.Contracts.Clients;
using Xunit;

namespace Belvinix.Tests.Common
{
    public class PlaceSelectionTests
    {
        /// <summary>
        /// One hall with a single free place priced at 100. It has a draw description so the clone
        /// tests can check that it gets copied.
        /// </summary>
        private static Scheme NewScheme()
        {
            var scheme = new Scheme { Id = 1, Title = "Зал", Draw = new SchemeObjectDrawDescription() };
            scheme.Objects.Add(new SchemePlace { Id = 2, ParentId = 1, PlaceId = 20, Status = PlaceStatus.Free, PlaceTypeName = "VIP", Cost = 100m });
            return scheme;
        }

        [Fact]
        public void CloneCopiesSchemeWithItsPlaces()
        {
            var scheme = NewScheme();
            scheme.NextLayerObject = NewScheme();

            // Clone goes deep, down to the next layer. Changing the copy's place leaves the
            // original Free, and even the draw description is a new object.
            var copy = (Scheme)scheme.Clone();
            var place = (SchemePlace)copy.NextLayerObject.Objects[0];
            place.Status = PlaceStatus.Sold;

            Assert.Equal(20, place.PlaceId);
            Assert.Equal(100m, place.Cost);
            Assert.Equal(PlaceStatus.Free, ((SchemePlace)scheme.NextLayerObject.Objects[0]).Status);
            Assert.NotSame(scheme.Draw, copy.Draw);
        }

        [Fact]
        public void SimpleCloneSharesPlacesButNotTheList()
        {
            var scheme = NewScheme();
            // SimpleClone copies the list but keeps the same place objects. Clearing the copy's
            // list still leaves the original with its one place.
            var copy = scheme.SimpleClone();

            Assert.Same(scheme.Objects[0], copy.Objects[0]);
            copy.Objects.Clear();
            Assert.Single(scheme.Objects);
            Assert.NotSame(scheme.Draw, copy.Draw);
        }

        [Fact]
        public void SchemeWithoutOwnObjectsShowsNextLayer()
        {
            // A new scheme has no objects of its own, so it asks for its next layer to be loaded.
            // Once NextLayerObject is set, Objects returns that layer's own list and nothing needs
            // loading.
            var scheme = new Scheme();
            Assert.True(scheme.NeedLoadNextLayerObject);

            var next = NewScheme();
            scheme.NextLayerObject = next;

            Assert.Same(next.Objects, scheme.Objects);
            Assert.False(scheme.NeedLoadNextLayerObject);
        }

        [Fact]
        public void DeepCopyRejectsNonSerializableType()
        {
            // This test class has no serialization attributes, so DeepCopy rejects it with
            // ArgumentException. A null input returns null instead of throwing.
            Assert.Throws<ArgumentException>(() => new PlaceSelectionTests().DeepCopy());
            Assert.Null(((SchemePlace)null).DeepCopy());
        }

        // Статус места уходит в уведомлении как член контракта данных (в том числе новый Occupied).
        [Theory]
        [InlineData(PlaceStatus.Reserved)]
        [InlineData(PlaceStatus.Occupied)]
        public void PlaceStatusChangeTravelsAsDataContract(PlaceStatus status)
        {
            var serializer = new DataContractSerializer(typeof(PlaceStatusChange));
            using (var stream = new MemoryStream())
            {
                // Only the status and the third argument, which reads back as ActivitySheduleId,
                // are compared after writing and reading with the same serializer.
                serializer.WriteObject(stream, new PlaceStatusChange(5, status, 7));
                stream.Position = 0;
                var change = (PlaceStatusChange)serializer.ReadObject(stream);
                Assert.Equal(status, change.Status);
                Assert.Equal(7, change.ActivitySheduleId);
            }
        }

        // Клиент сервиса выбора мест получает схему с местами (KnownType) через WCF.
        [Fact]
        public void ClientGetsPlaceSchemeFromService()
        {
            // A free port for the HTTP address, found by binding port 0 and releasing it before
            // the host opens.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var address = "http://localhost:" + port + "/PlaceSelection";

            var host = new ServiceHost(typeof(PlaceService));
            host.AddServiceEndpoint(typeof(ISoap1Api), new BasicHttpBinding(), address);
            host.Open();
            try
            {
                var client = new Soap1ApiClient(new BasicHttpBinding(), new EndpointAddress(address));
                var response = client.GetPlaceScheme(new GetPlaceSchemeRequest { SchemeId = 1, SiteId = "site" });
                client.Close();

                // IsType fails if the place arrives as any other type, even a base type. Its Free
                // status shows that its fields came through too.
                var place = Assert.IsType<SchemePlace>(response.Scheme.Objects[0]);
                Assert.Equal(PlaceStatus.Free, place.Status);
                Assert.False(response.Errors.Exists);
            }
            finally
            {
                host.Close();
            }
        }

        /// <summary>
        /// A stub host with a single instance that WCF creates from the type. Only GetPlaceScheme
        /// and Ping answer; every other operation throws NotSupportedException. The scheme returned
        /// is NewScheme with the requested id.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class PlaceService : ISoap1Api
        {
            public GetPlaceSchemeResponse GetPlaceScheme(GetPlaceSchemeRequest request)
            {
                var scheme = NewScheme();
                scheme.Id = request.SchemeId;
                return new GetPlaceSchemeResponse { Scheme = scheme };
            }

            public GetActivityPlaceSchemesResponse GetActivityPlaceSchemes(GetActivityPlaceSchemesRequest request) { throw new NotSupportedException(); }
            public GetActivityPlaceSchemesResponse GetActivityPlaceSchemesProjection(GetActivityPlaceSchemesProjectionRequest request) { throw new NotSupportedException(); }
            public SelectPlaceResponse SelectPlace(SelectPlaceRequest request) { throw new NotSupportedException(); }
            public ReservePlacesResponse ReservePlaces(ReservePlacesRequest request) { throw new NotSupportedException(); }
            public InitializationDataResponse GetInitializationData(InitializationDataRequest request) { throw new NotSupportedException(); }
            public ServiceResponse NotifyReservation(ReservePlacesRequest request) { throw new NotSupportedException(); }
            public void Ping() { }
        }
    }
}
