/*
 * Catalog requests: brand and product add-or-edit commands that share IAddEditRequest, their
 * validators, a file upload, and the product and drone DTOs. Both validators check only that Name
 * is not empty.
 */
using DroneCharts.Application.Requests;
using DroneCharts.Shared.Enums;
using DroneCharts.Application.Features.Products.Commands.AddEdit;
using FluentValidation;

namespace DroneCharts.Application.Requests
{
    /// <summary>A request that adds an item (default id) or edits the one with this id.</summary>
    public interface IAddEditRequest<TId>
    {
        TId Id { get; set; }
    }
}

namespace DroneCharts.Application.Requests.Catalog
{
    public class AddEditBrandRequest : IAddEditRequest<int>
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// Only Name is required; Description may be empty or null.
    /// </summary>
    public class AddEditBrandRequestValidator : AbstractValidator<AddEditBrandRequest>
    {
        public AddEditBrandRequestValidator()
        {
            RuleFor(request => request.Name).NotEmpty().WithMessage("Name is required!");
        }
    }

    /// <summary>A file to store for an item; the server keeps it in a folder named after DroneCMac.</summary>
    public class UploadRequest
    {
        public string DroneCMac { get; set; }

        /// <summary>
        /// The file's raw bytes; System.Text.Json writes a byte array as a base64 string.
        /// </summary>
        public byte[] Data { get; set; }

        public UploadType UploadType { get; set; }

        public string Extension { get; set; }
    }
}

namespace DroneCharts.Application.Features.Products.Commands.AddEdit
{
    public class AddEditProductItemCommand : IAddEditRequest<int>
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>The address of the product's drone.</summary>
        public string cMac { get; set; }
    }

    public class AddEditProductItemCommandValidator : AbstractValidator<AddEditProductItemCommand>
    {
        public AddEditProductItemCommandValidator()
        {
            RuleFor(request => request.Name).NotEmpty().WithMessage("Name is required!");
        }
    }
}

namespace DroneCharts.Domain.Entities.Catalog
{
    /// <summary>
    /// Inherits Id, Name, Description and cMac from the command, so a product's fields and its
    /// image travel in one object.
    /// </summary>
    public class ProductItemDto : AddEditProductItemCommand
    {
        public string Image { get; set; }
    }

    public class DroneItemDto
    {
        public string cMac { get; set; }

        public string Name { get; set; }
    }
}

namespace DroneCharts.Shared.Enums
{
    public enum UploadType
    {
        /// <summary>
        /// The only upload kind there is.
        /// </summary>
        Product
    }
}
