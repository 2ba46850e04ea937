/*
 * Stand-in for the native eofit.dll least-squares fitter, which can't be had here: the seven
 * functions that LeastSquareFitter calls. muparser evaluates the equation and GSL's
 * Levenberg-Marquardt solver fits it.
 *
 * The equation holds statements separated by ';', each "name = expression" or a bare
 * expression; the model is the value assigned to y, else the last statement's value. x and X are
 * the independent variable; the fitted parameters are the names given initial values.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <muParserDLL.h>
#include <gsl/gsl_errno.h>
#include <gsl/gsl_multifit_nlinear.h>

#define MAX_FITS 64
#define MAX_VARS 64

typedef struct
{
    muParserHandle_t parser;
    size_t count;
    double *x;
    double *y;
    double xValue;
    int nVars;
    char *varNames[MAX_VARS];
    double varValues[MAX_VARS];
    int yVar;
    int nParams;
    int paramVars[MAX_VARS];
    int maxIterations;
} Fit;

static Fit *fits[MAX_FITS];

static Fit *FitOf(int handle)
{
    return handle > 0 && handle <= MAX_FITS ? fits[handle - 1] : NULL;
}

static int VarIndex(Fit *fit, const char *name, int create)
{
    for (int i = 0; i < fit->nVars; i++)
        if (strcmp(fit->varNames[i], name) == 0)
            return i;
    if (!create || fit->nVars == MAX_VARS)
        return -1;
    fit->varNames[fit->nVars] = strdup(name);
    fit->varValues[fit->nVars] = 0;
    return fit->nVars++;
}

/* muparser calls this for each name it doesn't know yet. */
static double *NewVar(const char *name, void *userData)
{
    Fit *fit = userData;
    int index = VarIndex(fit, name, 1);
    return index < 0 ? NULL : &fit->varValues[index];
}

static double Model(Fit *fit, double x)
{
    int nResults = 0;
    fit->xValue = x;
    double *results = mupEvalMulti(fit->parser, &nResults);
    return fit->yVar >= 0 ? fit->varValues[fit->yVar] : nResults > 0 ? results[nResults - 1] : 0;
}

static int Residuals(const gsl_vector *params, void *data, gsl_vector *residuals)
{
    Fit *fit = data;
    for (int i = 0; i < fit->nParams; i++)
        fit->varValues[fit->paramVars[i]] = gsl_vector_get(params, i);
    for (size_t i = 0; i < fit->count; i++)
        gsl_vector_set(residuals, i, Model(fit, fit->x[i]) - fit->y[i]);
    return GSL_SUCCESS;
}

static void Release(Fit *fit)
{
    mupRelease(fit->parser);
    for (int i = 0; i < fit->nVars; i++)
        free(fit->varNames[i]);
    free(fit->x);
    free(fit->y);
    free(fit);
}

int EoFitEqCreate(const char *equation, const double *x, const double *y, int count)
{
    int slot = 0;
    while (slot < MAX_FITS && fits[slot] != NULL)
        slot++;
    if (slot == MAX_FITS || count < 1)
        return -1;

    gsl_set_error_handler_off();
    Fit *fit = calloc(1, sizeof(Fit));
    fit->count = count;
    fit->x = malloc(count * sizeof(double));
    fit->y = malloc(count * sizeof(double));
    memcpy(fit->x, x, count * sizeof(double));
    memcpy(fit->y, y, count * sizeof(double));
    fit->maxIterations = 100;

    /* muparser separates statements with ',': drop the empty ones and join the others. */
    char *expression = calloc(strlen(equation) + 1, 1);
    char *copy = strdup(equation);
    for (char *statement = strtok(copy, ";"); statement != NULL; statement = strtok(NULL, ";"))
    {
        if (strspn(statement, " \t\r\n") == strlen(statement))
            continue;
        if (*expression)
            strcat(expression, ",");
        strcat(expression, statement);
    }
    free(copy);

    fit->parser = mupCreate(muBASETYPE_FLOAT);
    mupDefineVar(fit->parser, "x", &fit->xValue);
    mupDefineVar(fit->parser, "X", &fit->xValue);
    mupSetVarFactory(fit->parser, NewVar, fit);
    mupSetExpr(fit->parser, expression);
    free(expression);
    fit->yVar = -1;
    Model(fit, fit->x[0]);
    if (mupError(fit->parser))
    {
        fprintf(stderr, "eofit: %s\n", mupGetErrorMsg(fit->parser));
        Release(fit);
        return -1;
    }
    /* The parse above made a variable of each name the equation assigns, y among them. */
    fit->yVar = VarIndex(fit, "y", 0);
    fits[slot] = fit;
    return slot + 1;
}

int EoFitSetMaxIterations(int handle, int maxIterations)
{
    Fit *fit = FitOf(handle);
    if (fit == NULL)
        return -1;
    fit->maxIterations = maxIterations;
    return 0;
}

int EoFitGetMaxIterations(int handle, int *maxIterations)
{
    Fit *fit = FitOf(handle);
    if (fit == NULL)
        return -1;
    *maxIterations = fit->maxIterations;
    return 0;
}

int EoFitEqSetInitialValue(int handle, const char *name, double value)
{
    Fit *fit = FitOf(handle);
    int index = fit == NULL ? -1 : VarIndex(fit, name, 1);
    if (index < 0)
        return -1;
    int param = 0;
    while (param < fit->nParams && fit->paramVars[param] != index)
        param++;
    if (param == fit->nParams)
        fit->paramVars[fit->nParams++] = index;
    fit->varValues[index] = value;
    return 0;
}

/* Returns 0 on convergence, else GSL's status (such as GSL_EMAXITER). */
int EoFitOptimize(int handle)
{
    Fit *fit = FitOf(handle);
    if (fit == NULL || fit->nParams == 0)
        return -1;
    gsl_multifit_nlinear_fdf fdf = { Residuals, NULL, NULL, fit->count, fit->nParams, fit };
    gsl_multifit_nlinear_parameters settings = gsl_multifit_nlinear_default_parameters();
    gsl_multifit_nlinear_workspace *work =
        gsl_multifit_nlinear_alloc(gsl_multifit_nlinear_trust, &settings, fit->count, fit->nParams);
    if (work == NULL)
        return GSL_EBADLEN;

    gsl_vector *start = gsl_vector_alloc(fit->nParams);
    for (int i = 0; i < fit->nParams; i++)
        gsl_vector_set(start, i, fit->varValues[fit->paramVars[i]]);
    int info;
    int status = gsl_multifit_nlinear_init(start, &fdf, work);
    if (status == GSL_SUCCESS)
        status = gsl_multifit_nlinear_driver(fit->maxIterations, 1e-10, 1e-10, 0.0, NULL, NULL, &info, work);
    gsl_vector *best = gsl_multifit_nlinear_position(work);
    for (int i = 0; i < fit->nParams; i++)
        fit->varValues[fit->paramVars[i]] = gsl_vector_get(best, i);
    gsl_vector_free(start);
    gsl_multifit_nlinear_free(work);
    return status;
}

int EoFitEqGetParam(int handle, const char *name, double *value)
{
    Fit *fit = FitOf(handle);
    int index = fit == NULL ? -1 : VarIndex(fit, name, 0);
    if (index < 0)
        return -1;
    *value = fit->varValues[index];
    return 0;
}

void EoFitClose(int handle)
{
    Fit *fit = FitOf(handle);
    if (fit != NULL)
    {
        Release(fit);
        fits[handle - 1] = NULL;
    }
}
