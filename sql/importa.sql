-- Schema of the tables and the stored function that src/residentes.cs uses.
CREATE TABLE casas (
    idcasa bigint PRIMARY KEY,
    direccion text,
    picol smallint
);

CREATE TABLE residentes (
    idresidente bigserial PRIMARY KEY,
    nombre text,
    idcasa bigint,
    auto text,
    placa text,
    obs text,
    f_alta timestamp DEFAULT now(),
    picol smallint,
    idfoto integer,
    muestra smallint,
    passw integer,
    activo smallint DEFAULT 1
);

CREATE TABLE trabajadores (
    passw integer
);

CREATE TABLE conceptos (
    idconcepto integer PRIMARY KEY,
    concepto text
);

-- Inserts a resident when widresidente is below 1, else updates that row; returns its id.
CREATE FUNCTION spresidente_graba(widresidente bigint, wnombre text, widcasa bigint, wauto text,
    wplaca text, wpicol smallint, widfoto integer, wobs text, wmuestra smallint, wpassw integer,
    widusuario bigint, wcasetalog integer) RETURNS bigint AS $$
BEGIN
    IF widresidente < 1 THEN
        INSERT INTO residentes (nombre, idcasa, auto, placa, picol, idfoto, obs, muestra, passw)
        VALUES (wnombre, widcasa, wauto, wplaca, wpicol, widfoto, wobs, wmuestra, wpassw)
        RETURNING idresidente INTO widresidente;
    ELSE
        UPDATE residentes SET nombre = wnombre, idcasa = widcasa, auto = wauto, placa = wplaca,
            picol = wpicol, idfoto = widfoto, obs = wobs, muestra = wmuestra, passw = wpassw
        WHERE idresidente = widresidente;
    END IF;
    RETURN widresidente;
END
$$ LANGUAGE plpgsql;
