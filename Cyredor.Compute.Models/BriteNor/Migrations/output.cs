/*
 * Moves the Outputs table between two schemas under Entity Framework Core migrations. Up drops the
 * Outputs-to-Calcs foreign key, makes CalcId required, adds six descriptive columns, rewrites the
 * seeded user's two timestamps, and re-adds the key with cascade delete. Down reverses this,
 * leaving CalcId nullable and re-adding the key with restrict delete. In both directions the key
 * is removed before CalcId is altered and recreated only after.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace BriteNor.Migrations
{
    public partial class output : Migration
    {
        /// <summary>
        /// Applies the schema change; the resulting model must match the snapshot in
        /// BuildTargetModel.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraint depends on CalcId, so it is dropped before the column's nullability
            // changes.
            migrationBuilder.DropForeignKey(
                name: "FK_Outputs_Calcs_CalcId",
                table: "Outputs");

            // Existing rows with a null CalcId would make this change fail, since nothing here
            // gives them a value.
            migrationBuilder.AlterColumn<int>(
                name: "CalcId",
                table: "Outputs",
                nullable: false,
                oldClrType: typeof(int),
                oldNullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Description",
                table: "Outputs",
                nullable: true);

            // Existing rows get Index 0 so the new non-null column can be added to a populated
            // table.
            migrationBuilder.AddColumn<int>(
                name: "Index",
                table: "Outputs",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "Latex",
                table: "Outputs",
                nullable: true);

            // Existing rows receive an empty Name, which satisfies NOT NULL.
            migrationBuilder.AddColumn<string>(
                name: "Name",
                table: "Outputs",
                nullable: false,
                defaultValue: "");

            migrationBuilder.AddColumn<string>(
                name: "Type",
                table: "Outputs",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Units",
                table: "Outputs",
                nullable: true);

            // Sets seeded user 1's LastAccess and UserSince to the values in the model's HasData,
            // so the stored seed row matches the model.
            migrationBuilder.UpdateData(
                table: "Users",
                keyColumn: "UserId",
                keyValue: 1,
                columns: new[] { "LastAccess", "UserSince" },
                values: new object[] { new DateTimeOffset(new DateTime(2020, 1, 8, 11, 37, 26, 345, DateTimeKind.Unspecified).AddTicks(2325), new TimeSpan(0, 0, 0, 0, 0)), new DateTimeOffset(new DateTime(2020, 1, 8, 11, 37, 26, 345, DateTimeKind.Unspecified).AddTicks(2940), new TimeSpan(0, 0, 0, 0, 0)) });

            // Recreated with cascade, so deleting a Calc now also deletes its Outputs.
            migrationBuilder.AddForeignKey(
                name: "FK_Outputs_Calcs_CalcId",
                table: "Outputs",
                column: "CalcId",
                principalTable: "Calcs",
                principalColumn: "CalcId",
                onDelete: ReferentialAction.Cascade);
        }

        /// <summary>
        /// Undoes Up: the key is dropped first, and the new columns go before CalcId becomes
        /// nullable again.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_Outputs_Calcs_CalcId",
                table: "Outputs");

            migrationBuilder.DropColumn(
                name: "Description",
                table: "Outputs");

            migrationBuilder.DropColumn(
                name: "Index",
                table: "Outputs");

            migrationBuilder.DropColumn(
                name: "Latex",
                table: "Outputs");

            migrationBuilder.DropColumn(
                name: "Name",
                table: "Outputs");

            migrationBuilder.DropColumn(
                name: "Type",
                table: "Outputs");

            migrationBuilder.DropColumn(
                name: "Units",
                table: "Outputs");

            migrationBuilder.AlterColumn<int>(
                name: "CalcId",
                table: "Outputs",
                nullable: true,
                oldClrType: typeof(int));

            // Puts back the seed timestamps that the row held before Up ran.
            migrationBuilder.UpdateData(
                table: "Users",
                keyColumn: "UserId",
                keyValue: 1,
                columns: new[] { "LastAccess", "UserSince" },
                values: new object[] { new DateTimeOffset(new DateTime(2019, 12, 18, 14, 48, 24, 796, DateTimeKind.Unspecified).AddTicks(7426), new TimeSpan(0, 0, 0, 0, 0)), new DateTimeOffset(new DateTime(2019, 12, 18, 14, 48, 24, 796, DateTimeKind.Unspecified).AddTicks(7918), new TimeSpan(0, 0, 0, 0, 0)) });

            // Restrict refuses to delete a Calc that still has Outputs.
            migrationBuilder.AddForeignKey(
                name: "FK_Outputs_Calcs_CalcId",
                table: "Outputs",
                column: "CalcId",
                principalTable: "Calcs",
                principalColumn: "CalcId",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
