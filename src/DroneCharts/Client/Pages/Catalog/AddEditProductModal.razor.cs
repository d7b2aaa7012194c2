/*
 * Generic add/edit product dialog. Loading fetches the product by the model's Id, expands its cMac
 * with the matching drone's name and makes the result the model. Uploading an image resizes it,
 * posts the bytes, stores the returned reference as the product image and then submits the form.
 */
using DroneCharts.Application.Features.Products.Commands.AddEdit;
using DroneCharts.Application.Requests.Catalog;
using DroneCharts.Domain.Entities.Catalog;
using DroneCharts.Shared.Constants.Application;
using DroneCharts.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using System;
using System.IO;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace DroneCharts.Client.Pages.Catalog
{
    public partial class AddEditProductModal<TRequest, TResponse, TId, TValidator>
    {
        #region Parameters

        [Parameter] public TRequest Model { get; set; }
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        [Inject] private ApplicationState ApplicationState { get; set; }
        [Inject] private IProductItemService ProductItemService { get; set; }
        [Inject] private IDroneItemService DroneItemService { get; set; }

        [Inject] private HttpConnector HttpConnector { get; set; }

        #endregion Parameters

        #region Fields

        /// <summary>
        /// Initial image source, taken from the loaded product.
        /// </summary>
        private string imageSrc { get; set; }

        #endregion Fields

        #region Methods

        protected override async Task LoadDataAsync()
        {
           

#pragma warning disable S6964 // Problem: This property value is populated by the Mapper.
            var product = await HttpConnector.CastGetIfSuccess<ProductItemDto>(Globals.ClientEndPoints.Products.GetById(Model.Id.ToString()));


            imageSrc = product?.Image;
            // The drone lookup runs only when the product exists and has a cMac.
            if (product != null && !string.IsNullOrEmpty(product.cMac))
            {
                var drone = await HttpConnector.CastGetIfSuccess<DroneItemDto>(Globals.ClientEndPoints.Drones.GetById(product.cMac));
                if (drone != null)
                {
                    // For example, a drone named Alpha with cMac AA:BB gives Alpha (AA:BB);
                    // without a matching drone, cMac stays as is.
                    product.cMac = drone.Name + " (" + product.cMac + ")";
                }
            }

            // Cast through object so the DTO can be assigned to the generic TRequest; it throws if
            // the DTO is not a TRequest.
            Model = (TRequest)(object)product;
#pragma warning restore S6964 // Problem: This property value is populated by the Mapper.
            
        }

        public async Task UploadFiles(InputFileChangeEventArgs e)
        {
            var file = e.File;
            if (file != null)
            {
                var extension = Path.GetExtension(e.File.Name);
                var format = "image/png";
                // Resized in the browser to fit within 480 by 480 pixels and re-encoded as PNG.
                var imageFile = await e.File.RequestImageFileAsync(format, 480, 480);
                var buffer = new byte[imageFile.Size];
                // Passing the size as the read limit lets files above the 512,000-byte default be
                // read.
                await using var stream = imageFile.OpenReadStream(imageFile.Size);
                await stream.ReadExactlyAsync(buffer);
                base.PrepareModel();


                string path;
                // Exact type match, so a subclass of the command takes the Guid branch.
                if(Model.GetType() == typeof(AddEditProductItemCommand))
                {
                    path = ((AddEditProductItemCommand)(object)Model).cMac;
                }else
                {
                    // A fresh Guid gives a unique upload key when the model is not the product
                    // command.
                    path = Guid.NewGuid().ToString();
                }
                
                var response = await HttpConnector.PostFileAsync(new UploadRequest { DroneCMac = path, Data = buffer, UploadType = DroneCharts.Shared.Enums.UploadType.Product, Extension = extension },Globals.ClientEndPoints.Uploads.Upload());
                var result = await response.ContentAs<DroneCharts.Application.Requests.Identity.UploadResponse>();
                // The upload's returned message is stored as the product's new image.
                await ProductItemService.ChangeImageAsync(Model.Id.ToString(), result.Message);

                // Runs the dialog's submit once the image is stored, so an upload also saves the
                // form.
                await OnValidSubmitAsync();
            }
        }
        #endregion Methods
    }
}
